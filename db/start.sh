#!/usr/bin/env bash
# Starts the PostgreSQL server the add-in talks to: a cluster run as user postgres on
# 127.0.0.1:5433 with trust for loopback, the role www-data and the databases dbdoc and ipbox
# with the schema beside this script. Run as root; a second run leaves a running server as it is.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
data=${GARSANIX_PGDATA:-/var/tmp/garsanix-pg}
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
run() { su postgres -s /bin/sh -c "$*"; }

if [ ! -s "$data/PG_VERSION" ]; then
    mkdir -p "$data"
    chown postgres "$data"
    run "$bin/initdb -D '$data' -U postgres -A trust" > /dev/null
fi
if ! run "$bin/pg_ctl -D '$data' status" > /dev/null 2>&1; then
    run "$bin/pg_ctl -D '$data' -l '$data/server.log' -w \
        -o \"-p 5433 -c listen_addresses=127.0.0.1 -k /tmp\" start" > /dev/null
fi

psql=(psql -h 127.0.0.1 -p 5433 -v ON_ERROR_STOP=1 -q)
if [ -z "$("${psql[@]}" -U postgres -d postgres -tAc "select 1 from pg_roles where rolname = 'www-data'")" ]; then
    "${psql[@]}" -U postgres -d postgres -c 'create role "www-data" login'
fi
for db in dbdoc ipbox; do
    if [ -z "$("${psql[@]}" -U postgres -d postgres -tAc "select 1 from pg_database where datname = '$db'")" ]; then
        "${psql[@]}" -U postgres -d postgres -c "create database $db owner \"www-data\""
        "${psql[@]}" -U www-data -d "$db" -f "$here/$db.sql"
    fi
done
echo "PostgreSQL is up on 127.0.0.1:5433 (databases dbdoc and ipbox)"
