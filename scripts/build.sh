#!/bin/bash
# Builds the SQL Server stand-in, the site into src/bin (with the Elsavex stand-in) and the tests.
set -e
cd "$(dirname "$0")/.."
for p in stubs/SqlServer src tests; do dotnet build $p -nologo -v q -clp:ErrorsOnly; done
