#!/usr/bin/env bash
# The test command: builds everything, recreates both sites' databases, starts both sites,
# runs all tests against them and stops what it started.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build -nologo -v q BriviZo.slnx
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait' EXIT
for site in "001_BriviZo 8001" "003_BriviZoDNNModulesUserManager 8003"; do
  set -- $site
  RESET_DB=1 bash stubs/start-site.sh "$1" "$2" > "/tmp/$1.log" 2>&1 & pids+=($!)
  # The first request compiles the module's controls.
  for i in $(seq 120); do
    curl -sf -o /dev/null "http://127.0.0.1:$2/Default.aspx?mid=1" && break
    kill -0 "${pids[-1]}" 2>/dev/null || { cat "/tmp/$1.log"; exit 1; }
    sleep 1
  done
done
log=$(mktemp)
SITE001=http://127.0.0.1:8001/ SITE003=http://127.0.0.1:8003/ dotnet test --no-build tests/Tests.csproj | tee "$log"
sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 passed, \1 failed/p' "$log"
