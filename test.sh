#!/usr/bin/env bash
# Builds everything and runs the tests under Mono (installs Mono, libgdiplus and Xvfb when missing).
set -euo pipefail
cd "$(dirname "$0")"
bash .ci/deps
dotnet build LibraGH.slnx -nologo -v q -clp:ErrorsOnly
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
set +e
xvfb-run -a mono "$runner" tests/bin/Debug/net48/LibraGH.Tests.dll -noappdomain -parallel none | tee /tmp/libragh-tests.log
rc=${PIPESTATUS[0]}
set -e
summary=$(grep -E "Total: [0-9]+" /tmp/libragh-tests.log | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
echo "$((total - failed)) passed, $((failed + errors)) failed"
exit $rc
