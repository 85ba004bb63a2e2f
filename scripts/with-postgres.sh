#!/usr/bin/env bash
# Runs the given command with a PostgreSQL server on 127.0.0.1:$PGPORT (55432 unless set). When none
# answers there, it installs Debian's postgresql package if missing, starts a throwaway cluster in a
# temporary folder and removes it when the command ends. The connection reaches the command as the
# setting BaseServiceDBSettings (environment variables BaseServiceDBSettings__*).
set -euo pipefail
PGPORT="${PGPORT:-55432}"
export BaseServiceDBSettings__ConnectionString="Host=127.0.0.1;Port=$PGPORT;Username=postgres;Database=postgres"
export BaseServiceDBSettings__DbType=Postgres
if ! pg_isready -q -h 127.0.0.1 -p "$PGPORT" 2>/dev/null; then
  if ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
  fi
  bin=$(dirname "$(ls /usr/lib/postgresql/*/bin/initdb | sort -V | tail -n 1)")
  data=$(mktemp -d)
  as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
  if [ "$(id -u)" = 0 ]; then chown postgres "$data"; fi
  as_postgres "$bin/initdb" -D "$data" -U postgres --auth=trust >/dev/null
  as_postgres "$bin/pg_ctl" -D "$data" -o "-h 127.0.0.1 -p $PGPORT -k $data" -l "$data/log" -w start >/dev/null
  trap 'as_postgres "$bin/pg_ctl" -D "$data" -m fast -w stop >/dev/null; rm -rf "$data"' EXIT
fi
"$@"
