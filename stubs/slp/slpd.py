#!/usr/bin/env python3
"""Stand-in for a network printer's SLP service agent, for tests only.

The library multicasts one SLP version 1 attribute request (function 6, AttrRqst) for the URL
"service:x-hpnp-discover:" to 224.0.1.60:427 and takes the sender of every reply as a device;
it does not read the reply. This script joins 224.0.1.60 on UDP 427 and answers such a request
with an SLPv1 attribute reply (function 7, AttrRply: same dialect, language, encoding and XID,
error 0, the attribute list --attrs) sent from --addr:427 (default 127.0.0.3), the printer's
address. Other datagrams are ignored.
Multicast is refused in the machine's own network namespace: run it inside the private one of
tools/in-netns. The pid goes to --pidfile once the sockets are bound; SIGTERM stops it.
Standard library only.
"""
import argparse
import os
import socket
import struct
import sys

GROUP = "224.0.1.60"
PORT = 427

p = argparse.ArgumentParser(description=__doc__.split("\n")[0])
p.add_argument("--addr", default="127.0.0.3", help="address the reply comes from")
p.add_argument("--service", default="service:x-hpnp-discover:", help="URL answered")
p.add_argument("--attrs", default="(name=Example printer)", help="attribute list of the reply")
p.add_argument("--pidfile")
a = p.parse_args()

try:
    host = os.stat("/proc/self/ns/net").st_ino == os.stat("/proc/1/ns/net").st_ino
except OSError:  # PID 1's namespace cannot be read (a container): trust tools/in-netns' mark
    host = os.environ.get("IN_NETNS") != "1"
if host:
    raise SystemExit("refusing multicast in the machine's own network namespace: run inside tools/in-netns")

group = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
group.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
group.bind((GROUP, PORT))
group.setsockopt(socket.IPPROTO_IP, socket.IP_ADD_MEMBERSHIP, socket.inet_aton(GROUP) + socket.inet_aton("0.0.0.0"))
out = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
out.bind((a.addr, PORT))
if a.pidfile:
    with open(a.pidfile + ".tmp", "w") as f:
        f.write("%d\n" % os.getpid())
    os.replace(a.pidfile + ".tmp", a.pidfile)

while True:
    data, peer = group.recvfrom(65535)
    # SLPv1 header: version, function, length, flags, dialect, language(2), encoding(2), XID(2).
    if len(data) < 16 or data[0] != 1 or data[1] != 6:
        continue
    # AttrRqst: previous responders list, then the URL, each led by its 16-bit length.
    (prlen,) = struct.unpack_from("!H", data, 12)
    (urllen,) = struct.unpack_from("!H", data, 14 + prlen)
    url = data[16 + prlen:16 + prlen + urllen].decode("ascii", "replace")
    if url != a.service:
        sys.stderr.write("slpd: request for %r from %s:%d ignored\n" % (url, peer[0], peer[1]))
        continue
    attrs = a.attrs.encode("ascii")
    body = struct.pack("!HH", 0, len(attrs)) + attrs
    reply = struct.pack("!BBHBB", 1, 7, 12 + len(body), 0, data[5]) + data[6:12] + body
    out.sendto(reply, peer)
