#!/usr/bin/env bash
# The start: builds the plug-in and the example, which does Grasshopper's part, and runs it.
set -euo pipefail
cd "$(dirname "$0")"
bash .ci/deps
dotnet build example/Example.csproj -nologo -v q -clp:ErrorsOnly
xvfb-run -a mono example/bin/Debug/net48/Example.exe
