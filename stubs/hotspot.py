#!/usr/bin/env python3
"""Stand-in for the HTTP parties of a hotspot that can't be had here: the hotspot's WISPr gateway,
the probe server behind it and the operator's card service. The program reaches it as its HTTP
proxy (http_proxy=http://127.0.0.1:8089), so no URL in the program changes.

Until a client has logged in, any host but the gateway's and the card service's gets the portal
page with the WISPr message; once logged in, it gets CONNECTED, as the probe server answers."""
import argparse
import os
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

GATEWAY = 'info.hotspot.example'        # host of WISPrLogger.DEFAULT_LOGOFF_URL
CARD_SERVICE = 'hotspot.example'        # host of HttpUtils' card service URLs
LOGOFF_URL = 'http://%s/logout' % GATEWAY

PORTAL = '''<html><head><title>HotspotTest</title></head>
<body>Please log in with your access code.
%s</body></html>
'''
WISPR_INITIAL = '''<!--
<WISPAccessGatewayParam>
  <Redirect>
    <MessageType>100</MessageType>
    <ResponseCode>0</ResponseCode>
    <AccessProcedure>1.0</AccessProcedure>
    <AccessLocation>HotspotTest</AccessLocation>
    <LocationName>HotspotTest</LocationName>
    <LoginURL>http://%s/login</LoginURL>
    <AbortLoginURL>http://%s/abort</AbortLoginURL>
  </Redirect>
</WISPAccessGatewayParam>
-->
''' % (GATEWAY, GATEWAY)
REPLY = '''<html><body><!--
<WISPAccessGatewayParam>
  <%s>
    <MessageType>%s</MessageType>
    <ResponseCode>%s</ResponseCode>%s
  </%s>
</WISPAccessGatewayParam>
--></body></html>
'''


class Cards:
    """The card file: 'CARD;service;activation;expiration;limit;traffic;used' is an issued card,
    the same line behind 'free ' a card not yet handed out."""

    def __init__(self, path):
        self.lock = threading.Lock()
        self.issued, self.free = {}, []
        with open(path) as f:
            for line in f:
                line = line.strip()
                if not line or line.startswith('#'):
                    continue
                free = line.startswith('free ')
                card, _, status = line[5 if free else 0:].strip().partition(';')
                if free:
                    self.free.append((card, status))
                else:
                    self.issued[card] = status

    def status(self, card):
        with self.lock:
            return self.issued.get(card)

    def hand_out(self, mac):
        with self.lock:
            if not self.free:
                return '0'
            card, status = self.free.pop(0)
            self.issued[card] = status
            print('free card %s to %s' % (card, mac), flush=True)
            return card


class Hotspot(BaseHTTPRequestHandler):
    logged_in = set()

    def do_GET(self):
        self.answer(None)

    def do_POST(self):
        length = int(self.headers.get('Content-Length') or 0)
        self.answer(parse_qs(self.rfile.read(length).decode('utf-8')))

    def answer(self, form):
        url = urlsplit(self.path)
        host = (url.hostname or self.headers.get('Host', '')).split(':')[0]
        client = self.client_address[0]
        field = lambda name: ((form or {}).get(name) or [''])[0]
        if host == GATEWAY and url.path == '/login' and form is not None:
            if self.server.cards.status(field('username')) is not None:
                self.logged_in.add(client)
                self.send(REPLY % ('AuthenticationReply', 120, 50, '\n    <LogoffURL>\n      %s\n    </LogoffURL>' % LOGOFF_URL, 'AuthenticationReply'))
            else:
                self.send(REPLY % ('AuthenticationReply', 120, 100, '', 'AuthenticationReply'))
        elif host == GATEWAY and url.path == '/logout':
            self.logged_in.discard(client)
            self.send(REPLY % ('LogoffReply', 130, 150, '', 'LogoffReply'))
        elif host == GATEWAY:
            self.send('Not found', 404)
        elif host == CARD_SERVICE and url.path == '/mobile/card_status.php':
            status = self.server.cards.status(field('username'))
            self.send(status if status is not None else 'Error: unknown card')
        elif host == CARD_SERVICE and url.path == '/w/cardw.php':
            self.send(self.server.cards.hand_out((parse_qs(url.query).get('mac') or [''])[0]))
        elif host == CARD_SERVICE and url.path == '/mobile/stat.php':
            print('stat ' + ' '.join('%s=%s' % (k, v[0]) for k, v in sorted((form or {}).items())), flush=True)
            self.send('OK')
        elif host == CARD_SERVICE:
            self.send('Not found', 404)
        elif client in self.logged_in:
            self.send('CONNECTED')
        else:
            self.send(PORTAL % ('' if self.server.no_wispr else WISPR_INITIAL))

    def send(self, body, code=200):
        data = body.encode('utf-8')
        self.send_response(code)
        self.send_header('Content-Type', 'text/html; charset=utf-8')
        if not self.server.no_length:
            self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        sys.stderr.write('%s %s\n' % (self.command, self.path))


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--port', type=int, default=8089)
    parser.add_argument('--cards', default=os.path.join(os.path.dirname(os.path.abspath(__file__)), 'cards.txt'))
    parser.add_argument('--no-wispr', action='store_true', help='the portal page has no WISPr message')
    parser.add_argument('--no-length', action='store_true', help='replies have no Content-Length and end with the connection, as streamed pages do')
    args = parser.parse_args()
    server = ThreadingHTTPServer(('127.0.0.1', args.port), Hotspot)
    server.cards, server.no_wispr, server.no_length = Cards(args.cards), args.no_wispr, args.no_length
    print('hotspot stand-in on 127.0.0.1:%d' % args.port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
