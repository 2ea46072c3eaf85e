#!/usr/bin/env bash
# Запускает одноразовый кластер PostgreSQL на 127.0.0.1, выполняет переданную команду,
# затем останавливает кластер и возвращает код завершения команды.
# Пример: scripts/with-services.sh dotnet test
set -u
pg_bin() { ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1; }
bin=$(pg_bin)
if [ -z "$bin" ]; then
  apt-get update && apt-get install -y postgresql || exit 1
  bin=$(pg_bin)
fi
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
port=${SECURITY_PG_PORT:-55432}
data=$(mktemp -d)
[ "$(id -u)" = 0 ] && chown postgres "$data"
as_pg "$bin/initdb" -D "$data" -U postgres --auth=trust >/dev/null || exit 1
trap 'as_pg "$bin/pg_ctl" -D "$data" -m fast stop >/dev/null; rm -rf "$data"' EXIT
as_pg "$bin/pg_ctl" -D "$data" -w -l "$data/server.log" -o "-h 127.0.0.1 -p $port -k $data" start >/dev/null \
  || { cat "$data/server.log"; exit 1; }
export ConnectionStrings__Security="Host=127.0.0.1;Port=$port;Username=postgres;Database=security"

"$@"
