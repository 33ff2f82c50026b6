#!/usr/bin/env python3
"""Stand-in for the rates feed server: answers GET /currency/?format=xml (with or without &r=...) with the
XML of a feed file, read again on each request.

Usage: python3 stubs/feed_server.py PORT FEED.xml
It listens on 127.0.0.1. The app reaches it as its proxy (http_proxy=http://127.0.0.1:PORT), so the request
line may hold the whole URL, http://rates.example/currency/?format=xml.
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit


class Feed(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != '/currency/' or parse_qs(url.query).get('format') != ['xml']:
            self.send_error(404)
            return
        with open(sys.argv[2], 'rb') as f:
            body = f.read()
        self.send_response(200)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(('127.0.0.1', int(sys.argv[1])), Feed).serve_forever()
