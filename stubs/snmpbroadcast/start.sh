#!/usr/bin/env bash
# Starts the stand-in printer that answers an SNMP broadcast (relay.py) in the background:
#   start.sh start PIDFILE [relay.py args...]
# Run it inside the private namespace of tools/in-netns, with the stand-in snmpd started.
exec "$(dirname "$0")/../start-python.sh" "$(dirname "$0")/relay.py" "$@"
