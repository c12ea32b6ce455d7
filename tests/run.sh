#!/usr/bin/env bash
# 全体をビルドし、テストを Mono と xunit のコンソールランナーで動かす
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/LocationRecord.Tests -c Release -nologo
packages="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')"
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/LocationRecord.Tests/bin/Release/net48/LocationRecord.Tests.dll
