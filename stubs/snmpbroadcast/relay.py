#!/usr/bin/env python3
"""Stand-in for a network printer answering an SNMP broadcast, for tests only.

snmpd cannot answer a datagram sent to a broadcast address (it replies from that address and
the send fails). This relay binds UDP --bind (default 198.18.0.255:161, the directed broadcast
of the private namespace of tools/in-netns), hands each request to the printer's agent
(--agent, default the stand-in snmpd on 127.0.0.1:161) and sends the agent's reply to the
requester from a fresh socket bound to --from (default 127.0.0.1), the printer's address.
A request the agent leaves unanswered (e.g. an unknown community) gets no reply.
The pid goes to --pidfile once the socket is bound; SIGTERM stops it. Standard library only.
"""
import argparse
import os
import socket
import sys

p = argparse.ArgumentParser(description=__doc__.split("\n")[0])
p.add_argument("--bind", default="198.18.0.255", help="address to receive the broadcast on")
p.add_argument("--port", type=int, default=161)
p.add_argument("--agent", default="127.0.0.1", help="address of the SNMP agent on --port")
p.add_argument("--from", dest="source", default="127.0.0.1", help="address the reply comes from")
p.add_argument("--pidfile")
a = p.parse_args()

listen = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
listen.bind((a.bind, a.port))
if a.pidfile:
    with open(a.pidfile + ".tmp", "w") as f:
        f.write("%d\n" % os.getpid())
    os.replace(a.pidfile + ".tmp", a.pidfile)
while True:
    request, peer = listen.recvfrom(65535)
    with socket.socket(socket.AF_INET, socket.SOCK_DGRAM) as agent:
        agent.settimeout(1)
        agent.sendto(request, (a.agent, a.port))
        try:
            reply = agent.recv(65535)
        except socket.timeout:
            sys.stderr.write("no answer from the agent for %s:%d\n" % peer)
            continue
    with socket.socket(socket.AF_INET, socket.SOCK_DGRAM) as out:
        out.bind((a.source, 0))
        out.sendto(reply, peer)
