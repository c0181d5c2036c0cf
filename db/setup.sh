#!/bin/sh
# Brings up the database the jobs run on: PostgreSQL 15 with orafce (Oracle's functions and dual),
# a cluster on this machine, a fresh database, and db/schema.sql loaded into it.
# Usage: db/setup.sh [database name]   (default: bentoclient; the connection string is BENTOCLIENT_DB)
set -e
DB=${1:-bentoclient}
PORT=${BENTOCLIENT_PGPORT:-5432}
PGDATA=${BENTOCLIENT_PGDATA:-/tmp/bentoclient-pgdata}
BIN=/usr/lib/postgresql/15/bin
HERE=$(cd "$(dirname "$0")" && pwd)
if [ ! -x $BIN/postgres ] || [ ! -f /usr/share/postgresql/15/extension/orafce.control ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 postgresql-15-orafce >/dev/null
fi
aspg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
if [ ! -f "$PGDATA/PG_VERSION" ]; then
    mkdir -p "$PGDATA"
    [ "$(id -u)" = 0 ] && chown postgres "$PGDATA"
    aspg $BIN/initdb -D "$PGDATA" -U postgres -A trust >/dev/null
fi
if ! aspg $BIN/pg_ctl -D "$PGDATA" status >/dev/null 2>&1; then
    aspg $BIN/pg_ctl -D "$PGDATA" -l "$PGDATA/server.log" -w -o "-p $PORT -k /tmp -c listen_addresses=127.0.0.1" start >/dev/null
fi
export PGOPTIONS="-c client_min_messages=warning"
PSQL="psql -q -h 127.0.0.1 -p $PORT -U postgres -v ON_ERROR_STOP=1"
$PSQL -d postgres -c "DROP DATABASE IF EXISTS $DB WITH (FORCE)" -c "CREATE DATABASE $DB"
$PSQL -d postgres -c "ALTER DATABASE $DB SET search_path = public, oracle, pg_catalog"
$PSQL -d $DB -f "$HERE/schema.sql" >/dev/null
echo "database $DB ready on 127.0.0.1:$PORT"
