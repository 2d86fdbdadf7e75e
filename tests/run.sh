#!/usr/bin/env bash
# Builds the app, the stand-ins and the tests, then runs the tests under Mono with a fresh HOME,
# so that Mono's current-user registry starts empty.
set -eu
cd "$(dirname "$0")"
dotnet build ObvoFen.Tests.csproj -nologo -v q
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
home=$(mktemp -d)
trap 'rm -rf "$home"' EXIT
HOME="$home" mono "$runner" bin/Debug/net48/ObvoFen.Tests.dll -noshadow -parallel none
