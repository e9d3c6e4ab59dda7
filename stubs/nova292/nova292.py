#!/usr/bin/python3
"""Stand-in for the nova292 network device: not the device, a small replacement that lets
FCom.CFComIPOpen, novaNet292Konfig and novaVPort run without one. Everything listens on 127.0.0.1.

- Message router on the TCP port of ip.cfg's third line (port 292), or --router-port: greets with
  "MESSAGE ROUTER VERSION <version>"; VERSION -> "MESSAGE VERSION <version>\\n"; LIVE ->
  "MESSAGE LIVE OK\\n"; CLOSE -> "MESSAGE ROUTER CONNECTION CLOSE\\n" and closes; NEW_START_NOVA292
  restarts the router, re-reading ip.cfg; a binary telegram (55 55 55 55 ...) is answered as the
  EYZ291 behind the device answers it (stubs/eyz291/eyz291.py).
- FTP server (Debian's python3-pyftpdlib) on --ftp-port, serving --root, where app/ip.cfg lies
  (lines: address, port 291, port 292, subnet, gateway), for --user / --password.

Run: nova292.py --root DIR [--ftp-port 21] [--user root] [--password PW] [--version 1.2.0.0]
     [--router-port N] [--silent]   (--silent: takes telegrams and commands, answers none)
"""
import argparse
import os
import socket
import socketserver
import sys
import threading

sys.path.insert(0, os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'eyz291'))
from eyz291 import Coupler  # noqa: E402
from pyftpdlib.authorizers import DummyAuthorizer  # noqa: E402
from pyftpdlib.handlers import FTPHandler  # noqa: E402
from pyftpdlib.servers import FTPServer  # noqa: E402

args = None
coupler = Coupler()
router = None


def router_port():
    if args.router_port:
        return args.router_port
    with open(os.path.join(args.root, 'app', 'ip.cfg')) as f:
        lines = [line.strip() for line in f if line.strip()]
    return int(lines[2])


class Router(socketserver.BaseRequestHandler):
    def handle(self):
        s = self.request
        s.sendall(('MESSAGE ROUTER VERSION %s\n' % args.version).encode())
        while True:
            try:
                data = s.recv(65536)
            except OSError:
                return
            if not data:
                return
            if data.startswith(b'\x55\x55\x55\x55'):
                answers = coupler.feed(data)
                if not args.silent and answers:
                    s.sendall(b''.join(answers))
                continue
            command = data.decode('ascii', 'replace').strip()
            print('router:', command, flush=True)
            if args.silent:
                continue
            if command == 'VERSION':
                s.sendall(('MESSAGE VERSION %s\n' % args.version).encode())
            elif command == 'LIVE':
                s.sendall(b'MESSAGE LIVE OK\n')
            elif command == 'CLOSE':
                s.sendall(b'MESSAGE ROUTER CONNECTION CLOSE\n')
                return
            elif command == 'NEW_START_NOVA292':
                threading.Thread(target=restart).start()
                return
            else:
                s.sendall(('ERROR unknown command %s\n' % command).encode())


class RouterServer(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def start_router():
    global router
    router = RouterServer(('127.0.0.1', router_port()), Router)
    threading.Thread(target=router.serve_forever, daemon=True).start()
    print('nova292 stand-in: router on 127.0.0.1:%d' % router.server_address[1], flush=True)


def restart():
    router.shutdown()
    router.server_close()
    start_router()


def main():
    global args
    p = argparse.ArgumentParser()
    p.add_argument('--root', required=True)
    p.add_argument('--ftp-port', type=int, default=21)
    p.add_argument('--user', default='root')
    p.add_argument('--password', default='')
    p.add_argument('--version', default='1.2.0.0')
    p.add_argument('--router-port', type=int, default=0)
    p.add_argument('--silent', action='store_true')
    args = p.parse_args()
    start_router()
    authorizer = DummyAuthorizer()
    authorizer.add_user(args.user, args.password, args.root, perm='elradfmw')
    handler = FTPHandler
    handler.authorizer = authorizer
    ftp = FTPServer(('127.0.0.1', args.ftp_port), handler)
    print('nova292 stand-in: FTP on 127.0.0.1:%d serving %s' % (args.ftp_port, args.root), flush=True)
    ftp.serve_forever()


if __name__ == '__main__':
    main()
