#!/usr/bin/env bash
# Builds everything (the example too), starts the device stand-in on its own port and pty, runs
# the tests under Mono with the modem-line stand-in preloaded, and stops the device afterwards.
# Exits non-zero when the build or a test fails. Run from the project's root: bash tests/run.sh
set -eu
cd "$(dirname "$0")/.."
dotnet build examples/PlateExample.csproj -nologo -v q
dotnet build tests/Tests.csproj -nologo -v q
gcc -shared -fPIC -o stubs/modemlines/modemlines.so stubs/modemlines/modemlines.c -ldl

export PLATE_TCP_PORT=${PLATE_TCP_PORT:-15020}
dir=$(mktemp -d)
export PLATE_SERIAL=$dir/plate
trap 'rm -rf "$dir"' EXIT

runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
bash stubs/device/start.sh "$PLATE_TCP_PORT" "$dir" \
  env LD_PRELOAD="$PWD/stubs/modemlines/modemlines.so" mono "$runner" tests/bin/Debug/net48/Tests.dll -parallel none "$@"
