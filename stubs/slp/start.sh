#!/usr/bin/env bash
# Starts the stand-in SLP service agent (slpd.py) in the background:
#   start.sh start PIDFILE [slpd.py args...]
# Returns once slpd.py has written its pid to PIDFILE (its sockets are bound by then).
# Run it inside the private namespace of tools/in-netns.
set -euo pipefail
[ "${1:-}" = start ] && [ $# -ge 2 ] || { echo "usage: $0 start PIDFILE [args...]" >&2; exit 2; }
pidfile=$2
shift 2
python3 "$(dirname "$0")/slpd.py" --pidfile "$pidfile" "$@" &
pid=$!
for _ in $(seq 100); do
    [ -s "$pidfile" ] && exit 0
    kill -0 "$pid" 2>/dev/null || exit 1
    sleep 0.05
done
exit 1
