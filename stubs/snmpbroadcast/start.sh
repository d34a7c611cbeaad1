#!/usr/bin/env bash
# Starts the stand-in printer that answers an SNMP broadcast (relay.py) in the background:
#   start.sh start PIDFILE [relay.py args...]
# Returns once relay.py has written its pid to PIDFILE (its socket is bound by then).
# Run it inside the private namespace of tools/in-netns, with the stand-in snmpd started.
set -euo pipefail
[ "${1:-}" = start ] && [ $# -ge 2 ] || { echo "usage: $0 start PIDFILE [args...]" >&2; exit 2; }
pidfile=$2
shift 2
python3 "$(dirname "$0")/relay.py" --pidfile "$pidfile" "$@" &
pid=$!
for _ in $(seq 100); do
    [ -s "$pidfile" ] && exit 0
    kill -0 "$pid" 2>/dev/null || exit 1
    sleep 0.05
done
exit 1
