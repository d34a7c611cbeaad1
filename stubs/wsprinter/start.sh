#!/usr/bin/env bash
# Starts the stand-in web-services printer (wsprinter.py) in the background:
#   start.sh start PIDFILE [wsprinter.py args...]
exec "$(dirname "$0")/../start-python.sh" "$(dirname "$0")/wsprinter.py" "$@"
