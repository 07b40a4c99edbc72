#!/usr/bin/env bash
# Builds the site and its tests, serves the site with start.sh and runs the tests under Mono.
set -eu
cd "$(dirname "$0")"
dotnet build tests -v q -nologo
log=$(mktemp)
./start.sh > "$log" 2>&1 &
trap 'kill $! 2>/dev/null; wait; rm -f "$log"' EXIT
for port in 14330 9000 8080; do
    for try in $(seq 120); do
        (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
        [ "$try" = 120 ] && { cat "$log"; exit 1; }
        sleep 1
    done
done
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/WebApplication1.Tests.dll || { cat "$log"; exit 1; }
