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
bash stubs/device/start.sh "$PLATE_TCP_PORT" "$dir" &
device=$!
trap 'kill $device 2>/dev/null; wait $device 2>/dev/null || true; rm -rf "$dir"' EXIT
for _ in $(seq 100); do (exec 4<>"/dev/tcp/127.0.0.1/$PLATE_TCP_PORT") 2>/dev/null && break; sleep 0.1; done

runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
LD_PRELOAD=$PWD/stubs/modemlines/modemlines.so mono "$runner" tests/bin/Debug/net48/Tests.dll -parallel none "$@"
