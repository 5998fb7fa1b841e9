-- Schema of the database ipbox, the mail server's users and their aliases, as src/BdPostgres.cs
-- reads them.

CREATE TABLE mailutilizador (
    utilizador text PRIMARY KEY,
    nome text,
    mail text,
    login text
);

CREATE TABLE mailaliases (
    utilizador text NOT NULL,
    alias text NOT NULL
);
