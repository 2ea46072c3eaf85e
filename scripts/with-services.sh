#!/usr/bin/env bash
# Запускает одноразовый кластер PostgreSQL и заглушку конечной точки токенов КриптоПро на 127.0.0.1,
# выполняет переданную команду, затем останавливает оба и возвращает код завершения команды.
# Пример: scripts/with-services.sh dotnet test
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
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
stub_pid=
trap '[ -n "$stub_pid" ] && kill "$stub_pid"; as_pg "$bin/pg_ctl" -D "$data" -m fast stop >/dev/null; rm -rf "$data"' EXIT
as_pg "$bin/pg_ctl" -D "$data" -w -l "$data/server.log" -o "-h 127.0.0.1 -p $port -k $data" start >/dev/null \
  || { cat "$data/server.log"; exit 1; }
export ConnectionStrings__Security="Host=127.0.0.1;Port=$port;Username=postgres;Database=security"

# Заглушка КриптоПро: сначала сборка, затем запуск из собранного, чтобы не соревноваться со сборкой команды
stub="$root/stubs/CryptoProTokenEndpoint"
stub_port=${SECURITY_CRYPTOPRO_PORT:-5089}
export CryptoPro__Authority="http://127.0.0.1:$stub_port" CryptoPro__ClientId=security \
  CryptoPro__ClientSecret=security-secret CryptoPro__RedirectUri=http://127.0.0.1/signin-cryptopro
dotnet build "$stub" -nologo -v q >/dev/null || exit 1
dotnet "$stub/bin/Debug/net10.0/CryptoProTokenEndpoint.dll" --contentRoot "$stub" --urls "$CryptoPro__Authority" \
  >"$data/cryptopro.log" 2>&1 &
stub_pid=$!
for _ in $(seq 100); do (echo >"/dev/tcp/127.0.0.1/$stub_port") 2>/dev/null && break; sleep 0.2; done

"$@"
