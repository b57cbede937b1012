#!/usr/bin/env bash
# Starts the example host (examples/JalveTec.RxControls) at http://127.0.0.1:5080 with MariaDB and the schema.
set -e
cd "$(dirname "$0")/.."
if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start
  for i in $(seq 30); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
for f in src/Database/*.sql; do mariadb < "$f"; done
# npm ci again when package-lock.json changed since the last install (new browser libraries)
[ -d src/wwwroot/lib ] && [ node_modules/.package-lock.json -nt package-lock.json ] || npm ci
exec dotnet run --project examples/JalveTec.RxControls --urls http://127.0.0.1:5080
