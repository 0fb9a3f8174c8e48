#!/bin/bash
# Builds every project and runs all tests. The PostgreSQL tests get a throw-away PostgreSQL 15
# cluster on a loopback port; it is stopped and removed when the tests end.
set -e
cd "$(dirname "$0")/.."
PGBIN=/usr/lib/postgresql/15/bin
PGPORT=${SQLPRO_TEST_PG_PORT:-55432}
PGDIR=$(mktemp -d /tmp/sqlpro-pg.XXXXXX)
chmod 755 "$PGDIR"
AS_PG=""
if [ "$(id -u)" = 0 ]; then chown postgres "$PGDIR"; AS_PG="runuser -u postgres --"; fi
echo sqlpro > "$PGDIR/pw"; chmod 644 "$PGDIR/pw"
$AS_PG "$PGBIN/initdb" -D "$PGDIR/data" -U postgres --auth=md5 --pwfile="$PGDIR/pw" -E UTF8 >/dev/null
stop_pg() { $AS_PG "$PGBIN/pg_ctl" -D "$PGDIR/data" -m immediate stop >/dev/null 2>&1 || true; rm -rf "$PGDIR"; }
trap stop_pg EXIT
$AS_PG "$PGBIN/pg_ctl" -D "$PGDIR/data" -l "$PGDIR/log" -w \
    -o "-c listen_addresses=127.0.0.1 -c port=$PGPORT -c unix_socket_directories=$PGDIR" start >/dev/null
export SQLPRO_TEST_PG="Host=127.0.0.1;Port=$PGPORT;Username=postgres;Password=sqlpro"
dotnet build SQLPro.sln
dotnet test tests/SQLPro.Tests/SQLPro.Tests.csproj --no-build
