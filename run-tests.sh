#!/usr/bin/env bash
# Installs Mono and Xvfb where they are missing, builds every project and runs all tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth
fi
dotnet build Formulas.sln -c Release
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Release/net48/Tests.dll -noappdomain -parallel none
