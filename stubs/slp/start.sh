#!/usr/bin/env bash
# Starts the stand-in SLP service agent (slpd.py) in the background:
#   start.sh start PIDFILE [slpd.py args...]
# Run it inside the private namespace of tools/in-netns.
exec "$(dirname "$0")/../start-python.sh" "$(dirname "$0")/slpd.py" "$@"
