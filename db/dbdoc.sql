-- Schema of the database dbdoc, the calendar and contact tables that the SQL in src/ reads and
-- writes. Column order follows the positional INSERTs in src/BdPostgres.cs; the columns that
-- src/Connect.cs casts with (int) are integers.

CREATE TABLE webcal_entry (
    cal_id integer PRIMARY KEY,
    cal_group_id integer,
    cal_link_id integer,
    cal_create_by text NOT NULL,
    cal_date integer NOT NULL,
    cal_time integer,
    cal_mod_date integer,
    cal_mod_time integer,
    cal_duration integer NOT NULL,
    cal_priority integer,
    cal_type text,
    cal_access text,
    cal_name text NOT NULL,
    cal_description text
);

CREATE TABLE webcal_entry_user (
    cal_id integer NOT NULL,
    cal_login text NOT NULL,
    cal_status text,
    cal_category integer,
    id_outlook text,
    PRIMARY KEY (cal_id, cal_login)
);

CREATE TABLE webcal_site_extras (
    cal_id integer NOT NULL,
    cal_name text NOT NULL,
    cal_type integer,
    cal_date integer,
    cal_remind integer,
    cal_data text
);

CREATE TABLE webcal_entry_repeats (
    cal_id integer PRIMARY KEY,
    cal_type text,
    cal_end integer,
    cal_frequency integer,
    cal_days text
);

CREATE TABLE webcal_entry_repeats_not (
    cal_id integer NOT NULL,
    cal_date integer NOT NULL
);

CREATE TABLE webcal_categories (
    cat_id integer PRIMARY KEY,
    cat_owner text,
    cat_name text
);

CREATE TABLE webcal_sincro (
    login text PRIMARY KEY,
    sincro_date integer,
    sincro_time integer
);

CREATE TABLE webcal_asst (
    cal_boss text NOT NULL,
    cal_assistant text NOT NULL,
    cal_asstperm text,
    PRIMARY KEY (cal_boss, cal_assistant)
);

CREATE TABLE tipoentidade (
    idtipoentidade integer PRIMARY KEY,
    nome text
);

CREATE TABLE atributo_entidade (
    idatributo integer PRIMARY KEY,
    nome text,
    telfixo text,
    telmovel text,
    fax text,
    ord integer,
    activo boolean,
    email text,
    observ text
);

CREATE TABLE entidade (
    idatributo integer NOT NULL,
    idtipoentidade integer NOT NULL
);

CREATE TABLE contacto (
    idcontacto integer PRIMARY KEY,
    idatributo integer,
    nome text,
    telfixo text,
    telmovel text,
    fax text,
    ord integer,
    activo boolean,
    email text,
    observacoes text,
    apresentacao text,
    cargo text,
    mailing boolean,
    aniversario date,
    idlocalizacao integer
);
