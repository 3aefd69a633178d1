#!/usr/bin/env bash
# Stand-in bench for GarreRa (no code of the real hosts): builds the stand-ins in stubs/, restores
# the tests and the example host before http_proxy is set, starts the dongle-and-module stand-in
# and the firmware server, sets what the control's process needs, runs the command it is given
# (under xvfb-run -a where there is no display) and stops what it started. Logs:
# /tmp/garrera-bench/dongle.log (every frame in and out) and firmware.log.
#
# Usage: bash stubs/bench.sh [--no-dongle] COMMAND [ARGS...]
#   --no-dongle  start no dongle stand-in: the tests start and stop their own
#
# COMMAND gets:
#   LD_PRELOAD            stubs/serial-lines.c, the modem lines that a pty lacks
#   GARRERA_DTR_FILE      where that library writes the DTR level for the dongle stand-in
#   GARRERA_PORT          the dongle's port, a link to the stand-in's pty
#   GARRERA_DONGLE        the dongle stand-in: mono "$GARRERA_DONGLE" [--blank] [--firmware-out FILE]
#   GARRERA_FIRMWARE_DIR  the folder that the firmware server serves
#   GARRERA_FIRMWARE_URL  its address, http://127.0.0.1:PORT/
#   http_proxy            the firmware server too, so that the control's fixed model URLs reach
#                         this machine and never the network
#   XDG_DESKTOP_DIR       /tmp/garrera-bench where $HOME/Desktop is missing: Mono's file dialogs
#                         start there and refuse every file name while it does not exist
set -euo pipefail
dongle=1
if [ "${1:-}" = "--no-dongle" ]; then
    dongle=0
    shift
fi
[ $# -gt 0 ] || { echo "usage: bash stubs/bench.sh [--no-dongle] COMMAND [ARGS...]" >&2; exit 2; }

here=$(cd "$(dirname "$0")" && pwd)
bench=/tmp/garrera-bench
rm -rf "$bench"
mkdir -p "$bench/firmware"

gcc -shared -fPIC -O2 -Wall -o "$bench/serial-lines.so" "$here/serial-lines.c" -ldl
dotnet build "$here/Dongle/Dongle.csproj" -nologo -v q -o "$bench/dongle" >"$bench/build.log" 2>&1 \
    || { cat "$bench/build.log" >&2; exit 1; }
# Restored here, before http_proxy is set below: NuGet would send its feed to the firmware server.
for project in "$here/../tests" "$here/../example"; do
    dotnet restore "$project" -v q >>"$bench/build.log" 2>&1 || { cat "$bench/build.log" >&2; exit 1; }
done

pids=()
stop() {
    exec 3>&- 2>/dev/null || true
    for pid in "${pids[@]}"; do
        kill "$pid" 2>/dev/null || true
    done
    wait 2>/dev/null || true
}
trap stop EXIT

http_port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 -m http.server "$http_port" --bind 127.0.0.1 --directory "$bench/firmware" >"$bench/firmware.log" 2>&1 &
pids+=($!)
for _ in $(seq 50); do
    python3 -c "import socket; socket.create_connection(('127.0.0.1', $http_port), 1)" 2>/dev/null && break
    sleep 0.1
done

export GARRERA_DTR_FILE="$bench/dtr"
export GARRERA_PORT="$bench/ttyRL0"
export GARRERA_DONGLE="$bench/dongle/Dongle.exe"
export GARRERA_FIRMWARE_DIR="$bench/firmware"
export GARRERA_FIRMWARE_URL="http://127.0.0.1:$http_port/"
export http_proxy="$GARRERA_FIRMWARE_URL"
export no_proxy="127.0.0.1,localhost"
[ -d "$HOME/Desktop" ] || export XDG_DESKTOP_DIR="$bench"

if [ "$dongle" = 1 ]; then
    mkfifo "$bench/dongle.in"
    mono "$GARRERA_DONGLE" <"$bench/dongle.in" >"$bench/dongle.log" 2>&1 &
    exec 3>"$bench/dongle.in"
    for _ in $(seq 100); do
        grep -q '^ready' "$bench/dongle.log" && break
        sleep 0.1
    done
    grep -q '^ready' "$bench/dongle.log" || { cat "$bench/dongle.log" >&2; exit 1; }
fi

export LD_PRELOAD="$bench/serial-lines.so${LD_PRELOAD:+:$LD_PRELOAD}"
status=0
if [ -n "${DISPLAY:-}" ]; then
    "$@" || status=$?
else
    xvfb-run -a -s "-screen 0 1024x768x24" "$@" || status=$?
fi
exit "$status"
