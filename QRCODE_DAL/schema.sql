-- Schema of the QRCODE data layer; loading it again starts from a clean state.
DROP TABLE IF EXISTS individu_qrcode_sended, individu, param_app_qrcode, mail_provider;

CREATE TABLE individu (
    num_badge integer PRIMARY KEY,
    nom text, prenom text, regime text, division text,
    responsable text, responsable_mail text,
    adresse1 text, adresse2 text, code_postal text, ville text,
    session text, pass text
);

CREATE TABLE individu_qrcode_sended (
    num_badge integer PRIMARY KEY REFERENCES individu (num_badge) ON DELETE CASCADE,
    date_envoi timestamp NOT NULL DEFAULT now()
);

CREATE TABLE param_app_qrcode (
    id integer PRIMARY KEY DEFAULT 1 CHECK (id = 1),
    offuscation_apha integer NOT NULL,
    offuscation_beta integer NOT NULL,
    lettre_type text NOT NULL,
    objet_mail text NOT NULL
);

CREATE TABLE mail_provider (
    id integer PRIMARY KEY DEFAULT 1 CHECK (id = 1),
    from_email text NOT NULL,
    host text NOT NULL,
    port integer NOT NULL,
    credential_user_name text,
    credential_user_password text
);

INSERT INTO individu VALUES (50001, 'DUPONT', 'Jean', 'Externe', 'Production', 'Marie MARTIN',
    'marie.martin@localhost', '1 rue de la Paix', '', '75002', 'Paris');
INSERT INTO param_app_qrcode (offuscation_apha, offuscation_beta, lettre_type, objet_mail)
VALUES (50000, 50500, 'Bonjour [RESPONSABLE],<br/>voici le code du badge [BADGE] de [PRENOM] [NOM] ([DIVISION]), le [DATE].',
    'Code badge');
INSERT INTO mail_provider (from_email, host, port, credential_user_name, credential_user_password)
VALUES ('qrcode@localhost', 'localhost', 2525, 'qrcode', 'qrcode');
