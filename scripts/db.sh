#!/usr/bin/env bash
# Starts a new private PostgreSQL cluster and the SQL Server stand-in (stubs/SqlServer) on
# 127.0.0.1:1433, then loads src/App_Data/*.sql and the files given as arguments through it;
# a file's database is its name up to the first dot (Env.sql and Env.data.sql go into Env).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=${RALVINIX_RUN:-/tmp/ralvinix}
pg=$run/pg
mkdir -p $run
[ -f $run/sqlserver.pid ] && kill $(cat $run/sqlserver.pid) 2>/dev/null || true
[ -f $pg/postmaster.pid ] && runuser -u postgres -- pg_ctl -D $pg -m immediate stop >/dev/null || true
rm -rf $pg && mkdir -p $pg && chown postgres $pg
runuser -u postgres -- initdb -D $pg -A trust -U postgres -E UTF8 --locale C.UTF-8 >$run/initdb.log
runuser -u postgres -- pg_ctl -D $pg -o "-k $pg -p ${PG_PORT:-5433} -c listen_addresses=''" -l $pg/server.log -w start >/dev/null
export PG_CONNECTION="Host=$pg;Port=${PG_PORT:-5433};Username=postgres"
stand=$root/stubs/SqlServer/bin/SqlServer.dll
for f in "$root"/src/App_Data/*.sql "$@"; do
  [ -f "$f" ] && dotnet $stand -d "$(basename "$f" | cut -d. -f1)" -i "$f"
done
nohup dotnet $stand >$run/sqlserver.log 2>&1 &
echo $! >$run/sqlserver.pid
for i in $(seq 50); do (echo >/dev/tcp/127.0.0.1/${SQLSERVER_PORT:-1433}) 2>/dev/null && exit 0; sleep 0.2; done
echo "SQL Server stand-in did not start; see $run/sqlserver.log" >&2
exit 1
