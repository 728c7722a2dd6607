#!/usr/bin/env bash
# Builds the site and the tests, starts the site with ./start.sh, runs every test under Mono, then stops the site.
set -e
cd "$(dirname "$0")"
./start.sh
trap './start.sh stop' EXIT
dotnet build tests/Portal.Tests.csproj -nologo -v q
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Portal.Tests.dll | tee .run/tests.log
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' .run/tests.log | tail -1)
total=$(echo "$summary" | sed 's/Total: \([0-9]*\).*/\1/')
failed=$(echo "$summary" | sed 's/.*Failed: \([0-9]*\).*/\1/')
skipped=$(echo "$summary" | sed 's/.*Skipped: \([0-9]*\).*/\1/')
echo "$((total - failed - skipped)) passed, $failed failed, $skipped skipped"
[ "$failed" = 0 ] && [ "$total" -gt 0 ]
