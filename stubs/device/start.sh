#!/usr/bin/env bash
# Starts the stand-in for the vibrating-plate controller (plate.py) and stays until stopped
# (Ctrl-C or kill): Modbus TCP on 127.0.0.1:PORT, and Modbus RTU on a socat pty pair whose
# caller's end is DIR/plate (the device's end is DIR/device).
# Usage: bash stubs/device/start.sh PORT DIR [COMMAND ...]
# Given a COMMAND, it runs that once the device is ready, then stops the device and exits with the
# command's status.
set -eu
port=$1 dir=$2
mkdir -p "$dir"
trap 'exit' INT TERM
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT
socat pty,raw,echo=0,link="$dir/device" pty,raw,echo=0,link="$dir/plate" &
for _ in $(seq 50); do [ -e "$dir/device" ] && [ -e "$dir/plate" ] && break; sleep 0.1; done
# Holding the caller's end open keeps socat alive while callers open and close the port.
exec 3<>"$dir/plate"
/usr/bin/python3 "$(dirname "$0")/plate.py" "$port" "$dir/device" &
for _ in $(seq 100); do (exec 4<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
echo "device ready: tcp 127.0.0.1:$port, serial $dir/plate"
if [ $# -gt 2 ]; then "${@:3}"; else wait; fi
