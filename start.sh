#!/usr/bin/env bash
# Serves the site at http://127.0.0.1:8080/ until stopped: builds it, creates the databases from
# their schema files when they are missing, and starts the SQL Server stand-in, fastcgi-mono-server4
# and nginx, stopping them all on exit.
set -eu
cd "$(dirname "$0")"
dotnet build src -v q -nologo
for db in Membership POS; do
    [ -f src/App_Data/$db.db ] || sqlite3 src/App_Data/$db.db < src/App_Data/$db.sql
done
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
python3 stubs/tds_sqlite.py 14330 src/App_Data/POS.db &
fastcgi-mono-server4 --applications=/:"$PWD/src" --socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD" -c nginx.conf -g "pid $run/nginx.pid;" &
wait
