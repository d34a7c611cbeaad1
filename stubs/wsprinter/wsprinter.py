#!/usr/bin/env python3
"""Stand-in for a web-services network printer (WS-Discovery + WS-Transfer), for tests only.

It is not a printer and not any maker's firmware: it answers just what the library's
NetMfp / WSHelper / WSResolver read.
- UDP (default port 3702, repeat --port for others, e.g. 27893 for the PC-connected probe):
  joins 239.255.255.250 and answers a SOAP Probe, multicast or unicast, with ProbeMatches:
  wsa(2004/08) RelatesTo = the probe's MessageID, a fresh MessageID, wsd(2005/04) Types holding
  "hpDevice", XAddrs = its HTTP URL, EndpointReference/Address "uuid:...", and a VendorExtension
  with DeviceIdentification/MakeAndModel, NICIdentification/MakeAndModel, IPv4Address,
  HardwareAddress (and Position / DeviceProxied / DeviceId on request).
- HTTP (--addr, --http-port): a POST holding a WS-Transfer Get is answered 200 with a
  GetResponse whose body is one wsx:Metadata element holding wsdp(2006/02) ThisModel
  (Manufacturer, ModelName, ModelNumber) and ThisDevice (FriendlyName, FirmwareVersion,
  SerialNumber); RelatesTo = the request's MessageID when it sent one. SOAP 1.2 is answered as
  application/soap+xml, SOAP 1.1 as text/xml.
Multicast is refused in the machine's own network namespace (run it inside a private one,
see tools/in-netns) unless --no-multicast. The pid goes to --pidfile once the sockets are
bound (so the file's presence means "ready"); the log goes to stderr. SIGTERM/SIGINT stop it.

Standard library only.
"""
import argparse
import errno
import http.server
import os
import select
import signal
import socket
import struct
import sys
import threading
import time
import uuid
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape

GROUP = "239.255.255.250"
NS_SOAP12 = "http://www.w3.org/2003/05/soap-envelope"
NS_SOAP11 = "http://schemas.xmlsoap.org/soap/envelope/"
NS_WSA = "http://schemas.xmlsoap.org/ws/2004/08/addressing"
NS_WSA10 = "http://www.w3.org/2005/08/addressing"
NS_WSD = "http://schemas.xmlsoap.org/ws/2005/04/discovery"
NS_WSDP = "http://schemas.xmlsoap.org/ws/2006/02/devprof"
NS_WSX = "http://schemas.xmlsoap.org/ws/2004/09/mex"
NS_WXF = "http://schemas.xmlsoap.org/ws/2004/09/transfer"
# Namespaces the client's XPaths use (WSHelper.GetVendorExtensionValueFromProbeMatch etc.).
NS_HPD = "http://www.hp.com/schemas/imaging/con/discovery/2006/09/19"
NS_DD = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0"
NS_PWG = "http://www.hp.com/schemas/imaging/con/pwg/sm/1.0"
ACTION_PROBE_MATCHES = NS_WSD + "/ProbeMatches"
ACTION_HELLO = NS_WSD + "/Hello"
ACTION_GET = NS_WXF + "/Get"
ACTION_GET_RESPONSE = NS_WXF + "/GetResponse"
IP_MULTICAST_ALL = getattr(socket, "IP_MULTICAST_ALL", 49)  # Linux

log_lock = threading.Lock()


def log(msg):
    with log_lock:
        sys.stderr.write("%s wsprinter[%d]: %s\n" % (time.strftime("%H:%M:%S"), os.getpid(), msg))
        sys.stderr.flush()


def e(text):
    return escape(str(text))


def local(tag):
    return tag.rsplit("}", 1)[-1]


def find_local(root, name):
    """First element anywhere under root whose local name is name."""
    for el in root.iter():
        if isinstance(el.tag, str) and local(el.tag) == name:
            return el
    return None


def parse_soap(data):
    """Returns (root, soap ns, wsa ns, MessageID, Action) or None if data is not a SOAP envelope."""
    try:
        root = ET.fromstring(data)
    except ET.ParseError:
        return None
    if local(root.tag) != "Envelope":
        return None
    soap_ns = root.tag[1:].split("}")[0] if root.tag.startswith("{") else ""
    header = find_local(root, "Header")
    wsa_ns, mid, action = NS_WSA, None, None
    if header is not None:
        for el in header:
            name, ns = local(el.tag), (el.tag[1:].split("}")[0] if el.tag.startswith("{") else "")
            if name == "MessageID":
                mid, wsa_ns = (el.text or "").strip(), ns or NS_WSA
            elif name == "Action":
                action = (el.text or "").strip()
                if ns:
                    wsa_ns = ns
    return root, soap_ns, wsa_ns, mid, action


class Device:
    def __init__(self, a):
        self.a = a
        self.uuid = a.uuid if a.uuid.startswith("uuid:") else "uuid:" + a.uuid
        self.instance = int(time.time())
        self.seq = 0
        self.seq_lock = threading.Lock()

    def next_seq(self):
        with self.seq_lock:
            self.seq += 1
            return self.seq

    @property
    def xaddr(self):
        return self.a.xaddr or "http://%s:%d/" % (self.a.addr, self.a.http_port)

    def types(self):
        t = "wsdp:Device"
        if not self.a.no_device_type:
            t += " hpd:hpDevice"
        if self.a.ledm:
            t += " hpd:hpLEDMDeviceType"
        return t

    def vendor_extension(self):
        a = self.a
        if a.no_vendor_extension:
            return ""
        parts = ["<hpd:VendorExtension>"]
        dev = "<dd:DeviceIdentification><dd:MakeAndModel>%s</dd:MakeAndModel>" % e(a.model)
        if a.fw:
            dev += "<dd:Version><dd:Revision>%s</dd:Revision></dd:Version>" % e(a.fw)
        parts.append(dev + "</dd:DeviceIdentification>")
        nic = "<dd:NICIdentification><dd:MakeAndModel>%s</dd:MakeAndModel>" % e(a.nic_model)
        if a.nic_fw:
            nic += "<dd:Version><dd:Revision>%s</dd:Revision></dd:Version>" % e(a.nic_fw)
        parts.append(nic + "</dd:NICIdentification>")
        parts.append("<dd:IPv4Address>%s</dd:IPv4Address>" % e(a.ip or a.addr))
        if a.mac:
            parts.append("<dd:HardwareAddress>%s</dd:HardwareAddress>" % e(a.mac))
        if a.position is not None:
            parts.append("<dd:Position>%d</dd:Position>" % a.position)
        if a.proxied:
            parts.append("<dd:DeviceProxied>true</dd:DeviceProxied>")
        if a.device_id:
            parts.append("<pwg:DeviceId>%s</pwg:DeviceId>" % e(a.device_id))
        parts.append("</hpd:VendorExtension>")
        return "".join(parts)

    def envelope(self, header, body):
        # Compact on purpose: the client splits EndpointReference's InnerText and XAddrs' InnerXml.
        return ('<?xml version="1.0" encoding="utf-8"?>'
                '<soap:Envelope xmlns:soap="%s" xmlns:wsa="%s" xmlns:wsd="%s" xmlns:wsdp="%s" '
                'xmlns:hpd="%s" xmlns:dd="%s" xmlns:pwg="%s">'
                '<soap:Header>%s</soap:Header><soap:Body>%s</soap:Body></soap:Envelope>'
                % (NS_SOAP12, NS_WSA, NS_WSD, NS_WSDP, NS_HPD, NS_DD, NS_PWG, header, body))

    def discovery_header(self, action, relates_to=None):
        h = ("<wsa:To>%s/role/anonymous</wsa:To><wsa:Action>%s</wsa:Action>"
             "<wsa:MessageID>urn:uuid:%s</wsa:MessageID>" % (NS_WSA, action, uuid.uuid4()))
        if relates_to is not None:
            h += "<wsa:RelatesTo>%s</wsa:RelatesTo>" % e(relates_to)
        h += '<wsd:AppSequence InstanceId="%d" MessageNumber="%d"/>' % (self.instance, self.next_seq())
        return h

    def match_body(self):
        return ("<wsa:EndpointReference><wsa:Address>%s</wsa:Address></wsa:EndpointReference>"
                "<wsd:Types>%s</wsd:Types><wsd:XAddrs>%s</wsd:XAddrs>"
                "<wsd:MetadataVersion>1</wsd:MetadataVersion>%s"
                % (e(self.uuid), self.types(), e(self.xaddr), self.vendor_extension()))

    def probe_matches(self, probe_id):
        relates = "urn:uuid:%s" % uuid.uuid4() if self.a.wrong_relates_to else probe_id
        body = "<wsd:ProbeMatches><wsd:ProbeMatch>%s</wsd:ProbeMatch></wsd:ProbeMatches>" % self.match_body()
        return self.envelope(self.discovery_header(ACTION_PROBE_MATCHES, relates), body)

    def hello(self):
        body = "<wsd:Hello>%s</wsd:Hello>" % self.match_body()
        h = ("<wsa:To>urn:schemas-xmlsoap-org:ws:2005:04:discovery</wsa:To>"
             "<wsa:Action>%s</wsa:Action><wsa:MessageID>urn:uuid:%s</wsa:MessageID>"
             '<wsd:AppSequence InstanceId="%d" MessageNumber="%d"/>'
             % (ACTION_HELLO, uuid.uuid4(), self.instance, self.next_seq()))
        return self.envelope(h, body)

    def get_response(self, soap_ns, wsa_ns, request_id):
        a = self.a
        header = ("<wsa:Action>%s</wsa:Action><wsa:MessageID>urn:uuid:%s</wsa:MessageID>"
                  % (ACTION_GET_RESPONSE, uuid.uuid4()))
        if request_id:
            header += "<wsa:RelatesTo>%s</wsa:RelatesTo>" % e(request_id)
        if wsa_ns == NS_WSA:
            header = "<wsa:To>%s/role/anonymous</wsa:To>" % NS_WSA + header
        body = ('<wsx:Metadata xmlns:wsx="%s">'
                '<wsx:MetadataSection Dialect="%s/ThisModel"><wsdp:ThisModel>'
                "<wsdp:Manufacturer>%s</wsdp:Manufacturer><wsdp:ModelName>%s</wsdp:ModelName>"
                "<wsdp:ModelNumber>%s</wsdp:ModelNumber><wsdp:PresentationUrl>%s</wsdp:PresentationUrl>"
                "</wsdp:ThisModel></wsx:MetadataSection>"
                '<wsx:MetadataSection Dialect="%s/ThisDevice"><wsdp:ThisDevice>'
                "<wsdp:FriendlyName>%s</wsdp:FriendlyName><wsdp:FirmwareVersion>%s</wsdp:FirmwareVersion>"
                "<wsdp:SerialNumber>%s</wsdp:SerialNumber></wsdp:ThisDevice></wsx:MetadataSection>"
                '<wsx:MetadataSection Dialect="%s/Relationship">'
                '<wsdp:Relationship Type="%s/host"><wsdp:Host>'
                "<wsa:EndpointReference><wsa:Address>%s</wsa:Address></wsa:EndpointReference>"
                "<wsdp:Types>%s</wsdp:Types><wsdp:ServiceId>%s</wsdp:ServiceId>"
                "</wsdp:Host></wsdp:Relationship></wsx:MetadataSection></wsx:Metadata>"
                % (NS_WSX, NS_WSDP, e(a.manufacturer), e(a.model), e(a.model_number), e(self.xaddr),
                   NS_WSDP, e(a.friendly_name or a.model), e(a.fw or ""), e(a.serial),
                   NS_WSDP, NS_WSDP, e(self.uuid), self.types(), e(self.uuid)))
        env = ('<?xml version="1.0" encoding="utf-8"?>'
               '<soap:Envelope xmlns:soap="%s" xmlns:wsa="%s" xmlns:wsdp="%s" xmlns:hpd="%s">'
               "<soap:Header>%s</soap:Header><soap:Body>%s</soap:Body></soap:Envelope>"
               % (soap_ns, wsa_ns, NS_WSDP, NS_HPD, header, body))
        return env

    def fault(self, soap_ns, wsa_ns, code, reason):
        if soap_ns == NS_SOAP11:
            body = ("<soap:Fault><faultcode>soap:%s</faultcode><faultstring>%s</faultstring></soap:Fault>"
                    % ("Client" if code == "Sender" else "Server", e(reason)))
        else:
            body = ('<soap:Fault><soap:Code><soap:Value>soap:%s</soap:Value></soap:Code>'
                    '<soap:Reason><soap:Text xml:lang="en">%s</soap:Text></soap:Reason></soap:Fault>'
                    % (code, e(reason)))
        header = "<wsa:Action>%s/fault</wsa:Action>" % wsa_ns
        return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s" xmlns:wsa="%s">'
                "<soap:Header>%s</soap:Header><soap:Body>%s</soap:Body></soap:Envelope>"
                % (soap_ns, wsa_ns, header, body))


def make_http_handler(dev):
    a = dev.a

    class Handler(http.server.BaseHTTPRequestHandler):
        protocol_version = "HTTP/1.1"
        server_version = "wsprinter-standin/1.0"

        def log_message(self, fmt, *args):
            log("http %s %s" % (self.client_address[0], fmt % args))

        def read_body(self):
            if "chunked" in self.headers.get("Transfer-Encoding", "").lower():
                data = b""
                while True:
                    size = int(self.rfile.readline().split(b";")[0].strip() or b"0", 16)
                    if size == 0:
                        while self.rfile.readline() not in (b"\r\n", b"\n", b""):
                            pass
                        return data
                    data += self.rfile.read(size)
                    self.rfile.readline()
            return self.rfile.read(int(self.headers.get("Content-Length") or 0))

        def reply(self, status, ctype, text):
            data = text.encode("utf-8")
            self.send_response(status)
            self.send_header("Content-Type", ctype)
            self.send_header("Content-Length", str(len(data)))
            self.end_headers()
            self.wfile.write(data)

        def do_GET(self):
            self.reply(405, "text/plain", "POST a WS-Transfer Get\n")

        def do_POST(self):
            body = self.read_body()
            parsed = parse_soap(body)
            if parsed is None:
                log("http POST %s: not a SOAP envelope (%d bytes)" % (self.path, len(body)))
                self.reply(400, "text/plain", "not a SOAP envelope\n")
                return
            root, soap_ns, wsa_ns, mid, action = parsed
            # SOAP 1.2 may carry the action in the Content-Type instead of a header.
            ctype_req = self.headers.get("Content-Type", "")
            if action is None and 'action="' in ctype_req:
                action = ctype_req.split('action="', 1)[1].split('"', 1)[0]
            if action is None:
                action = (self.headers.get("SOAPAction") or "").strip('"') or None
            ctype = ("text/xml" if soap_ns == NS_SOAP11 else "application/soap+xml") + "; charset=utf-8"
            log("http POST %s soap=%s action=%s MessageID=%s" % (self.path, soap_ns, action, mid))
            want_path = "/" + dev.uuid.split(":")[-1]
            if a.strict_path and self.path.rstrip("/") != want_path:
                log("http POST %s: wrong path, expected %s" % (self.path, want_path))
                self.reply(404, "text/plain", "no such endpoint\n")
                return
            if action != ACTION_GET:
                self.reply(500, ctype, dev.fault(soap_ns, wsa_ns, "Sender", "action not supported: %s" % action))
                return
            if a.http_fault:
                self.reply(500, ctype, dev.fault(soap_ns, wsa_ns, "Receiver", "stand-in told to fail"))
                return
            self.reply(200, ctype, dev.get_response(soap_ns, wsa_ns, mid))

    return Handler


def in_host_netns():
    """True if this process shares PID 1's network namespace (the machine's own); None if unknown.
    Where PID 1's namespace cannot be read (a container), tools/in-netns' IN_NETNS=1 marks a private one."""
    try:
        return os.stat("/proc/self/ns/net").st_ino == os.stat("/proc/1/ns/net").st_ino
    except OSError:
        return False if os.environ.get("IN_NETNS") == "1" else None


def open_udp(a, port, mreq_if):
    """Returns (unicast socket, multicast socket or None) for one UDP port."""
    uni = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    uni.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    try:
        # Multicast comes in on the group socket only (else a 0.0.0.0 socket would answer twice).
        uni.setsockopt(socket.IPPROTO_IP, IP_MULTICAST_ALL, 0)
    except OSError:
        pass
    uni.bind((a.udp_addr, port))
    mc = None
    if not a.no_multicast:
        mc = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
        mc.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        mc.bind((GROUP, port))
        mreq = struct.pack("4s4s", socket.inet_aton(GROUP), socket.inet_aton(mreq_if))
        try:
            mc.setsockopt(socket.IPPROTO_IP, socket.IP_ADD_MEMBERSHIP, mreq)
        except OSError as ex:
            if ex.errno == errno.ENODEV:
                raise SystemExit("cannot join %s on interface %s (no multicast route?): give --mcast-if ADDR"
                                 % (GROUP, mreq_if))
            raise
    return uni, mc


def main():
    p = argparse.ArgumentParser(description="Stand-in web-services printer (WS-Discovery + WS-Transfer) for tests.")
    p.add_argument("--addr", default="127.0.0.1", help="HTTP address, also the advertised IPv4Address (default 127.0.0.1)")
    p.add_argument("--http-port", type=int, default=5357, help="HTTP port (default 5357)")
    p.add_argument("--port", type=int, action="append", dest="ports",
                   help="UDP port to answer probes on; repeat for more (default 3702; the PC-connected probe uses 27893)")
    p.add_argument("--udp-addr", default="0.0.0.0", help="address the unicast UDP socket binds (default 0.0.0.0)")
    p.add_argument("--mcast-if", help="local address of the interface to join the group on (default: --addr unless loopback, else the route)")
    p.add_argument("--no-multicast", action="store_true", help="do not join the group (unicast probes only)")
    p.add_argument("--allow-host-netns", action="store_true", help="allow multicast in the machine's own network namespace (do not)")
    p.add_argument("--uuid", default=str(uuid.uuid4()), help="endpoint uuid (default random)")
    p.add_argument("--model", default="Example LaserPrinter 4000", help="device MakeAndModel and ModelName")
    p.add_argument("--model-number", default="EX4000A", help="wsdp:ModelNumber")
    p.add_argument("--manufacturer", default="Example Imaging", help="wsdp:Manufacturer")
    p.add_argument("--friendly-name", help="wsdp:FriendlyName (default the model)")
    p.add_argument("--serial", default="EXSN000001", help="wsdp:SerialNumber")
    p.add_argument("--nic-model", default="Example NIC 100", help="NICIdentification/MakeAndModel")
    p.add_argument("--fw", default="20240101", help="device firmware revision ('' for none)")
    p.add_argument("--nic-fw", default="N.01.02", help="NIC firmware revision ('' for none)")
    p.add_argument("--ip", help="advertised dd:IPv4Address (default --addr)")
    p.add_argument("--mac", default="02:00:00:AA:BB:CC", help="dd:HardwareAddress ('' for none)")
    p.add_argument("--xaddr", help="advertised XAddrs (default http://ADDR:HTTP-PORT/)")
    p.add_argument("--position", type=int, help="dd:Position (port of a proxy)")
    p.add_argument("--proxied", action="store_true", help="add dd:DeviceProxied true")
    p.add_argument("--ledm", action="store_true", help="add hpLEDMDeviceType to Types")
    p.add_argument("--device-id", help="pwg:DeviceId string, e.g. 'MFG:Example;MDL:LaserPrinter 4000;'")
    p.add_argument("--wrong-relates-to", action="store_true", help="negative test: ProbeMatches RelatesTo a fresh id")
    p.add_argument("--no-device-type", action="store_true", help="negative test: Types without hpDevice")
    p.add_argument("--no-vendor-extension", action="store_true", help="negative test: no VendorExtension")
    p.add_argument("--http-fault", action="store_true", help="negative test: answer the Get with a SOAP fault (500)")
    p.add_argument("--strict-path", action="store_true", help="404 unless the POST path is /<uuid> as the client builds it")
    p.add_argument("--silent", action="store_true", help="negative test: read probes but never answer")
    p.add_argument("--delay-ms", type=int, default=0, help="wait before answering a multicast probe")
    p.add_argument("--hello", action="store_true", help="send a Hello to the group on each UDP port at start")
    p.add_argument("--pidfile", help="write the pid here once ready; removed on exit")
    a = p.parse_args()
    a.ports = a.ports or [3702]
    dev = Device(a)

    if not a.no_multicast or a.hello:
        host = in_host_netns()
        if host is not False and not a.allow_host_netns:
            raise SystemExit("refusing multicast in the machine's own network namespace%s: run inside a private "
                             "namespace (tools/in-netns) or pass --no-multicast"
                             % ("" if host else " (could not tell)"))
    mreq_if = a.mcast_if or (a.addr if not a.addr.startswith("127.") else "0.0.0.0")

    socks = {}  # fileno -> (socket, port, unicast socket to answer from, is_multicast)
    for port in a.ports:
        uni, mc = open_udp(a, port, mreq_if)
        socks[uni.fileno()] = (uni, port, uni, False)
        if mc is not None:
            socks[mc.fileno()] = (mc, port, uni, True)

    httpd = http.server.ThreadingHTTPServer((a.addr, a.http_port), make_http_handler(dev))
    httpd.daemon_threads = True
    threading.Thread(target=httpd.serve_forever, daemon=True).start()

    stop = threading.Event()

    def on_signal(signum, frame):
        stop.set()
    signal.signal(signal.SIGTERM, on_signal)
    signal.signal(signal.SIGINT, on_signal)

    if a.pidfile:
        with open(a.pidfile + ".tmp", "w") as f:
            f.write("%d\n" % os.getpid())
        os.replace(a.pidfile + ".tmp", a.pidfile)
    log("ready: %s udp %s:%s%s, http %s, MakeAndModel=%r serial=%r"
        % (dev.uuid, a.udp_addr, ",".join(map(str, a.ports)),
           "" if a.no_multicast else " + group %s (if %s)" % (GROUP, mreq_if), dev.xaddr, a.model, a.serial))

    if a.hello:
        for port in a.ports:
            s = next(v[2] for v in socks.values() if v[1] == port)
            s.setsockopt(socket.IPPROTO_IP, socket.IP_MULTICAST_TTL, 1)
            if mreq_if != "0.0.0.0":
                s.setsockopt(socket.IPPROTO_IP, socket.IP_MULTICAST_IF, socket.inet_aton(mreq_if))
            s.sendto(dev.hello().encode("utf-8"), (GROUP, port))
            log("sent Hello to %s:%d" % (GROUP, port))

    try:
        while not stop.is_set():
            try:
                ready, _, _ = select.select(list(socks), [], [], 0.5)
            except InterruptedError:
                continue
            for fd in ready:
                sock, port, answer_from, multicast = socks[fd]
                try:
                    data, peer = sock.recvfrom(65535)
                except OSError:
                    continue
                handle_datagram(dev, data, peer, port, answer_from, multicast)
    finally:
        httpd.shutdown()
        if a.pidfile:
            try:
                with open(a.pidfile) as f:
                    if f.read().strip() == str(os.getpid()):
                        os.remove(a.pidfile)
            except OSError:
                pass
        log("stopped")


def handle_datagram(dev, data, peer, port, answer_from, multicast):
    kind = "multicast" if multicast else "unicast"
    parsed = parse_soap(data.rstrip(b"\0"))
    if parsed is None:
        log("%s udp/%d from %s:%d: not a SOAP envelope, ignored" % (kind, port, peer[0], peer[1]))
        return
    root, soap_ns, wsa_ns, mid, action = parsed
    probe = find_local(root, "Probe")
    if probe is None or (probe.tag.startswith("{") and not probe.tag.startswith("{" + NS_WSD)):
        # Hello/Bye/ProbeMatches of others (or our own Hello looped back): not for us.
        log("%s udp/%d from %s:%d: %s, ignored" % (kind, port, peer[0], peer[1], action or "no Action"))
        return
    types = find_local(probe, "Types")
    log("%s Probe udp/%d from %s:%d MessageID=%s Types=%r"
        % (kind, port, peer[0], peer[1], mid, (types.text or "").strip() if types is not None else None))
    if not mid:
        log("probe without MessageID: not answered")
        return
    if dev.a.silent:
        log("--silent: not answered")
        return
    if multicast and dev.a.delay_ms:
        time.sleep(dev.a.delay_ms / 1000.0)
    reply = dev.probe_matches(mid).encode("utf-8")
    try:
        answer_from.sendto(reply, peer)
        log("ProbeMatches (%d bytes) to %s:%d" % (len(reply), peer[0], peer[1]))
    except OSError as ex:
        log("sending ProbeMatches to %s:%d failed: %s" % (peer[0], peer[1], ex))


if __name__ == "__main__":
    main()
