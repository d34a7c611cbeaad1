#!/bin/bash
# Stands in for a network printer's SNMP agent: runs Debian's snmpd as the printer of
# printer.conf on udp 127.0.0.1:161 (needs root for port 161).
#   start.sh start PIDFILE            start the printer (awake), its pid in PIDFILE
#   start.sh start PIDFILE sleeping   start the printer asleep (adds sleeping.conf)
#   start.sh start PIDFILE twoport    a print server of two ports (adds twoport.conf)
#   start.sh start PIDFILE auto       answering also at the addresses of auto.conf (adds auto.conf)
#   start.sh start PIDFILE pc         a PC with an HP proxy agent (pc.conf instead of printer.conf)
#   start.sh stop PIDFILE             stop it by its pid
# State (log, persistent dir) lives in $SNMPD_DIR (default /tmp/printer-snmpd).
set -eu
here=$(cd "$(dirname "$0")" && pwd)
dir=${SNMPD_DIR:-${TMPDIR:-/tmp}/printer-snmpd}
pidfile=${2:?usage: $0 start|stop PIDFILE [sleeping] [twoport] [auto] [pc]}

stop() {
    if [ -s "$pidfile" ]; then
        pid=$(cat "$pidfile")
        kill "$pid" 2>/dev/null || true
        for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
        rm -f "$pidfile"
    fi
}

case "$1" in
    stop) stop; exit 0 ;;
    start) conf=$here/printer.conf; [ "${3:-}" = pc ] && conf=; for variant in "${@:3}"; do conf=${conf:+$conf,}$here/$variant.conf; done ;;
    *) echo "usage: $0 start|stop PIDFILE [sleeping] [twoport] [auto] [pc]" >&2; exit 2 ;;
esac

if ! command -v snmpd >/dev/null 2>&1 && [ ! -x /usr/sbin/snmpd ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq snmpd >/dev/null
fi
snmpd=$(command -v snmpd || echo /usr/sbin/snmpd)

stop
# Listening addresses of the configuration that are not local yet (auto.conf's) go on lo, and only
# inside a private network namespace (tools/in-netns), never in the machine's own.
for addr in $(sed -n 's/^agentaddress //p' ${conf//,/ } | tr , '\n' | sed 's/^udp://; s/:161$//'); do
    ip route get "$addr" 2>/dev/null | grep -q '^local ' && continue
    if [ "$(readlink /proc/self/ns/net)" = "$(readlink /proc/1/ns/net)" ]; then
        echo "not adding $addr to lo in the machine's own network namespace: run inside tools/in-netns" >&2
        exit 1
    fi
    ip addr add "$addr/32" dev lo
done
# A fresh persistent dir each start, so the v3 users are created from printer.conf again.
rm -rf "$dir/persist"
mkdir -p "$dir/persist"
# -C: only the given config files; -m "": load no MIB files; the daemon forks and writes its pid.
MIBS= "$snmpd" -C -c "$conf" -p "$pidfile" --persistentDir="$dir/persist" -m "" -Lf "$dir/snmpd.log"
for _ in $(seq 50); do [ -s "$pidfile" ] && break; sleep 0.1; done
if [ ! -s "$pidfile" ]; then
    echo "snmpd did not start; see $dir/snmpd.log" >&2
    exit 1
fi
