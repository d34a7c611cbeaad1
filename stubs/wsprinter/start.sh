#!/usr/bin/env bash
# Starts the stand-in web-services printer in the background for a test:
#   start.sh start PIDFILE [wsprinter.py args...]
# Returns once wsprinter.py has written its pid to PIDFILE (its sockets are bound by then).
set -euo pipefail
[ "${1:-}" = start ] && [ $# -ge 2 ] || { echo "usage: $0 start PIDFILE [args...]" >&2; exit 2; }
pidfile=$2
shift 2
python3 "$(dirname "$0")/wsprinter.py" --pidfile "$pidfile" "$@" &
pid=$!
for _ in $(seq 100); do
    [ -s "$pidfile" ] && exit 0
    kill -0 "$pid" 2>/dev/null || exit 1
    sleep 0.05
done
exit 1
