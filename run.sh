#!/usr/bin/env bash
# The setup that the README's two commands share, then one of them:
#   ./run.sh test    builds and runs all tests under Xvfb, with a fresh %APPDATA%
#   ./run.sh start   starts the API stand-in and the program on $DISPLAY
# Run as root: it installs Debian packages and sets up PostgreSQL's cluster 15/main.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || [ ! -e /usr/lib/libgdiplus.so ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb libgdiplus
fi

# The database that the program's default database.json points at.
# A machine restored from an image may keep a killed server's pid and lock files, and a reused
# pid makes them look alive to `pg_ctl status` and to the server; pg_lsclusters checks the process.
if [ "$(pg_lsclusters -h 15 main | cut -d' ' -f4)" != online ]; then
    rm -f /var/run/postgresql/.s.PGSQL.5432.lock
    pg_ctlcluster 15 main start
fi
as_postgres() { (cd / && runuser -u postgres -- psql -qAt -v ON_ERROR_STOP=1 -c "$1"); }
[ "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'salonbooking'")" = 1 ] \
    || as_postgres "CREATE ROLE salonbooking LOGIN PASSWORD 'salonbooking'"
[ "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = 'salonbooking'")" = 1 ] \
    || as_postgres "CREATE DATABASE salonbooking OWNER salonbooking"
PGOPTIONS="-c client_min_messages=warning" PGPASSWORD=salonbooking psql -h localhost -U salonbooking -d salonbooking -q -v ON_ERROR_STOP=1 -f src/schema.sql

# Builds the program and the stand-in too.
dotnet build tests/SalonBooking.Tests.csproj -nologo -v q

case "${1:-}" in
test)
    # Mono maps %APPDATA% to XDG_CONFIG_HOME, so the program's files are made afresh.
    export XDG_CONFIG_HOME="$(mktemp -d)"
    xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
        tests/bin/Debug/net48/SalonBooking.Tests.dll
    ;;
start)
    mono stubs/AppointmentsApi/bin/Debug/net48/AppointmentsApi.exe &
    trap "kill $!" EXIT
    mono src/bin/Debug/net48/SalonBooking.exe
    ;;
*)
    echo "usage: $0 test|start" >&2
    exit 2
    ;;
esac
