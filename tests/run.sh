#!/usr/bin/env bash
# Builds the program and runs the tests under a virtual display, then prints
# the closing line "N passed, N failed".
set -o pipefail
log=$(mktemp)
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
xvfb-run -a dotnet test Security.slnx 2>&1 | tee "$log"
status=$?
line=$(grep -E "^(Passed|Failed)!" "$log" | tail -1)
passed=$(echo "$line" | sed -nE 's/.*Passed: *([0-9]+).*/\1/p')
failed=$(echo "$line" | sed -nE 's/.*Failed: *([0-9]+).*/\1/p')
echo "${passed:-0} passed, ${failed:-0} failed"
[ -n "$line" ] || exit 1
exit $status
