#!/usr/bin/env bash
# Starts a python3 stand-in of stubs/ in the background, for the start.sh beside it:
#   start-python.sh SCRIPT start PIDFILE [SCRIPT args...]
# Returns once SCRIPT has written its pid to PIDFILE (its sockets are bound by then).
set -euo pipefail
script=$1
shift
[ "${1:-}" = start ] && [ $# -ge 2 ] || { echo "usage: $0 SCRIPT start PIDFILE [args...]" >&2; exit 2; }
pidfile=$2
shift 2
python3 "$script" --pidfile "$pidfile" "$@" &
pid=$!
for _ in $(seq 100); do
    [ -s "$pidfile" ] && exit 0
    kill -0 "$pid" 2>/dev/null || exit 1
    sleep 0.05
done
exit 1
