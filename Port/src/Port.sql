-- Tables of the front end that Port.dll reads and writes.
CREATE TABLE parametre_utilisateur (cle text PRIMARY KEY, valeur text NOT NULL);
CREATE TABLE audit_nf525 (no_audit serial PRIMARY KEY, date_audit timestamp NOT NULL DEFAULT now(), fonction text NOT NULL, detail text NOT NULL);
