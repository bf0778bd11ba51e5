-- Stand-in tables (see stubs/): the sale and its sales day, the member card, the prepaid card, the
-- service ticket, the voucher and the drawer, with just the columns that the stand-ins read.
CREATE TABLE journee_vente (no_journee bigint PRIMARY KEY, date_vte date NOT NULL, nom_magasin text NOT NULL, pays int NOT NULL);
CREATE TABLE carte_client (no_carte bigint PRIMARY KEY, ident text NOT NULL, nom text NOT NULL, prenom text NOT NULL, mail1 text NOT NULL, membre boolean NOT NULL, points numeric NOT NULL);
CREATE TABLE carte_client_code (no_carte bigint NOT NULL, code text NOT NULL);
CREATE TABLE ligvte (no_ligvte bigint PRIMARY KEY, no_journee bigint NOT NULL, no_carte bigint, post_email boolean NOT NULL, mode_ecole boolean NOT NULL);
CREATE TABLE ligvte_copie (no_ligvte bigint NOT NULL, motif text NOT NULL);
CREATE TABLE cp_carte (no_cp_carte bigint PRIMARY KEY, valeur numeric NOT NULL, date_validite date NOT NULL, date_depart date NOT NULL, code text NOT NULL);
CREATE TABLE ticket_service (no_ticket_service bigint PRIMARY KEY, titre text NOT NULL, texte_ticket text NOT NULL);
CREATE TABLE bon (no_bon bigint PRIMARY KEY, type_bon int NOT NULL, flag int NOT NULL, nb_impression int NOT NULL DEFAULT 0);
CREATE TABLE ouverture_tiroir (date_ouverture timestamp NOT NULL DEFAULT now());
