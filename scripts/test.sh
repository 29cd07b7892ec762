#!/bin/bash
# Builds everything, starts PostgreSQL, the SQL Server stand-in (with tests/data/*.sql) and the
# site, then runs the tests under Mono; exits non-zero when a test fails.
set -eo pipefail
cd "$(dirname "$0")/.."
scripts/build.sh
scripts/db.sh tests/data/*.sql
scripts/site.sh
run=${RALVINIX_RUN:-/tmp/ralvinix}
rc=0
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/RalviNix.Tests.dll -noshadow -xml $run/tests.xml "$@" || rc=$?
grep -o '<assembly [^>]*' $run/tests.xml | sed -E 's/.* passed="([0-9]+)" failed="([0-9]+)".*/tests: \1 passed, \2 failed/'
exit $rc
