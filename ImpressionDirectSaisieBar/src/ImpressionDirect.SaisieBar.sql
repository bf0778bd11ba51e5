-- Tables of the stock movements that ImpressionTransfert reads, with just the columns it names.
CREATE TABLE magasin (no_magasin int PRIMARY KEY, code_magasin int NOT NULL, nom text, ville text, t_nomsociete text);
CREATE TABLE collection (no_collection int PRIMARY KEY, libelle text);
CREATE TABLE mvtent (no_mvtent int PRIMARY KEY, libelle text);
CREATE TABLE mvtmagasin (no_mvtmagasin bigint PRIMARY KEY, code_ent bigint NOT NULL, typeent int NOT NULL, datevaleur date NOT NULL,
	no_magasin int, no_magasinlien int, no_collection int, no_mvtent int);
CREATE TABLE marque (no_marque int PRIMARY KEY, nom text);
CREATE TABLE sous_famille (no_sous_famille int PRIMARY KEY, code_rfs text);
CREATE TABLE modele (no_modele int PRIMARY KEY, code_modele text NOT NULL, libelle text, no_marque int, no_sous_famille int);
CREATE TABLE niveau1 (no_niveau1 int PRIMARY KEY, libelle text);
CREATE TABLE niveau2 (no_niveau2 int PRIMARY KEY, libelle text);
CREATE TABLE niveau3 (no_niveau3 int PRIMARY KEY, libelle text);
CREATE TABLE niveau4 (no_niveau4 int PRIMARY KEY, libelle text);
CREATE TABLE critmod (no_critmod int PRIMARY KEY, no_modele int NOT NULL, libelle text, no_niveau1 int, no_niveau2 int, no_niveau3 int, no_niveau4 int);
CREATE TABLE libtaille (no_libtaille int PRIMARY KEY, libelle text, ordre int);
CREATE TABLE article (no_article int PRIMARY KEY, no_critmod int NOT NULL, no_libtaille int);
CREATE TABLE code (no_code int PRIMARY KEY, code text NOT NULL, type int NOT NULL);
CREATE TABLE critcode (no_code int NOT NULL, no_critmod int NOT NULL, no_libtaille int);
CREATE TABLE mvtlig (no_mvtlig int PRIMARY KEY, no_mvtmagasin bigint NOT NULL, no_critmod int);
CREATE TABLE mvtdet (no_mvtlig int NOT NULL, no_article int NOT NULL, qt_cde int NOT NULL, qt_mvt int NOT NULL, qt_a int NOT NULL);
