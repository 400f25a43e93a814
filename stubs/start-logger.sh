#!/usr/bin/env bash
# Stand-in for a GPS logger, used because no logger is attached: links two ptys with socat, runs
# the stand-in on one end and prints the other end, the port the library should open.
# Usage: stubs/start-logger.sh <transystem|teldevia|skytraq6> <image file> [nmea file]
set -euo pipefail

if [ $# -lt 2 ] || [ $# -gt 3 ]; then
    echo "usage: $0 <transystem|teldevia|skytraq6> <image file> [nmea file]" >&2
    exit 2
fi
REPO=$(cd "$(dirname "$0")/.." && pwd)
FILES=("$(realpath "$2")")
[ $# -lt 3 ] || FILES+=("$(realpath "$3")")
DIR=$(mktemp -d)
SOCAT=
LOGGER=

cleanup() {
    [ -z "$LOGGER" ] || kill -- "-$LOGGER" 2>/dev/null || true
    [ -z "$SOCAT" ] || kill "$SOCAT" 2>/dev/null || true
    wait || true
    rm -rf "$DIR"
}
trap cleanup EXIT
trap 'exit 130' INT TERM

socat -d -d pty,raw,echo=0,link="$DIR/logger" pty,raw,echo=0,link="$DIR/app" 2>"$DIR/socat.log" &
SOCAT=$!
for _ in $(seq 100); do
    if [ -e "$DIR/logger" ] && [ -e "$DIR/app" ]; then break; fi
    sleep 0.1
done
if [ ! -e "$DIR/app" ]; then
    cat "$DIR/socat.log" >&2
    exit 1
fi

# In a process group of its own, so that the stand-in itself (not only dotnet run) is stopped.
setsid dotnet run --project "$REPO/stubs/LoggerDevice" -- "$1" "$DIR/logger" "${FILES[@]}" &
LOGGER=$!
echo "$DIR/app"
wait "$LOGGER"
