#!/usr/bin/env bash
# Installs Debian's PostgreSQL where it is missing, starts the cluster 15/main and creates the login
# role and the databases that the settings name (default: appfrm). Safe to run again.
#   bash scripts/setup-postgres.sh [database ...]
# APPFRM_DB_USER and APPFRM_DB_PASSWORD set the role (default: appfrm / appfrm).
set -euo pipefail
user=${APPFRM_DB_USER:-appfrm}
password=${APPFRM_DB_PASSWORD:-appfrm}
[ $# -gt 0 ] || set -- appfrm

if [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql-15
fi
pg_lsclusters -h | grep -q '^15 *main ' || pg_createcluster 15 main
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
for _ in $(seq 30); do pg_isready -q -h localhost -p 5432 && break; sleep 1; done

sql() { runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1 -v user="$user" -v password="$password" "$@"; }
sql <<'SQL'
SELECT format('CREATE ROLE %I LOGIN', :'user') WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = :'user') \gexec
ALTER ROLE :"user" PASSWORD :'password';
SQL
for db in "$@"; do
  sql -v db="$db" <<'SQL'
SELECT format('CREATE DATABASE %I OWNER %I', :'db', :'user') WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = :'db') \gexec
SQL
done
