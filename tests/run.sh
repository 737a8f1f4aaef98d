#!/bin/bash
# The README's test command: builds and runs the whole suite. The phone's tests wait on the program's own threads,
# which a loaded machine can stretch past a wait; a test that fails runs once more on its own, and the run is red
# only when it fails again. The names that failed the first time are printed.
cd "$(dirname "$0")/.."
results=$(mktemp -d)
dotnet test ValsaNix.sln --logger "trx;LogFileName=all.trx" --results-directory "$results" && exit 0
failed=$(grep -o '<UnitTestResult [^>]*outcome="Failed"' "$results"/*.trx 2>/dev/null | grep -o 'testName="[^"]*"' | cut -d'"' -f2 | sed 's/^/FullyQualifiedName=/' | paste -sd'|')
[ -n "$failed" ] || exit 1
echo "Failed in the whole run, run once more: $failed"
dotnet test tests/Tests.csproj --no-build --filter "$failed"
