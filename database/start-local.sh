#!/bin/bash
# Starts a PostgreSQL 15 cluster of its own for UpdateBIM (standing in for the SQL Server database,
# reached through stubs/SqlClient), creates the database UpdateBIM with the schema of UpdateBIM.sql
# and puts the SQL Server-style connection string in the registry value CadenaConexion under
# HKCU\SOFTWARE\IXVIRIO\UpdateBIM (and prints it).
#   database/start-local.sh [folder]     (default /tmp/updatebim-pg; port: UPDATEBIM_PG_PORT or 55432)
# Running it again with the same folder reuses the cluster and the database.
set -e
DIR="${1:-/tmp/updatebim-pg}"
PORT="${UPDATEBIM_PG_PORT:-55432}"
BIN=/usr/lib/postgresql/15/bin
SCHEMA="$(cd "$(dirname "$0")" && pwd)/UpdateBIM.sql"
DBUSER=updatebim
DBPASS=updatebim

# PostgreSQL refuses to run as root: as root, run its programs as the postgres user.
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

mkdir -p "$DIR"
[ "$(id -u)" = 0 ] && chown postgres: "$DIR"
if [ ! -f "$DIR/data/PG_VERSION" ]; then
  as_pg "$BIN/initdb" -D "$DIR/data" -U postgres --auth-local=trust --auth-host=scram-sha-256 -E UTF8 --locale=C.UTF-8 >/dev/null
fi
if ! as_pg "$BIN/pg_ctl" -D "$DIR/data" status >/dev/null 2>&1; then
  as_pg "$BIN/pg_ctl" -D "$DIR/data" -l "$DIR/postgres.log" -w \
    -o "-p $PORT -k $DIR -c listen_addresses=127.0.0.1" start >/dev/null
fi

psql_as() { local user="$1"; shift; as_pg "$BIN/psql" -h "$DIR" -p "$PORT" -U "$user" -v ON_ERROR_STOP=1 -q -X "$@"; }
if [ -z "$(psql_as postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'UpdateBIM'")" ]; then
  psql_as postgres -c "DO \$\$ BEGIN IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = '$DBUSER') THEN CREATE ROLE $DBUSER LOGIN PASSWORD '$DBPASS'; END IF; END \$\$"
  psql_as postgres -c "CREATE DATABASE \"UpdateBIM\" OWNER $DBUSER"
  # The schema is read here and handed on standard input, so the postgres user need not reach it.
  psql_as "$DBUSER" -d UpdateBIM -1 < "$SCHEMA"
fi

CS="Data Source=127.0.0.1,$PORT;Initial Catalog=UpdateBIM;User ID=$DBUSER;Password=$DBPASS"
# The add-in reads the connection string from the registry (Mono keeps it under ~/.mono/registry).
python3 "$(dirname "$0")/../stubs/set-registry.py" CadenaConexion "$CS"
echo "$CS"
