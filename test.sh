#!/usr/bin/env bash
# Builds the solution, starts the licence server stand-in, runs the tests under Mono and ends
# with the line "N passed, N failed".
set -u
cd "$(dirname "$0")"
dotnet build tBreak.sln -c Release || exit 1
export MONO_IOMAP=all
mono stubs/LicenseServer/bin/Release/net48/LicenseServer.exe 18471 &
stub=$!
trap 'kill $stub' EXIT
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/18471) 2>/dev/null && break; sleep 0.2; done
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=$(mktemp)
mono "$runner" tests/tBreak.Tests/bin/Release/net48/tBreak.Tests.dll 2>&1 | tee "$out"
status=${PIPESTATUS[0]}
read total errors failed skipped < <(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$out" | tr -dc '0-9 \n' | tr -s ' ')
echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed"
exit $status
