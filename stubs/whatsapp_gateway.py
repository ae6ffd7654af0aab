#!/usr/bin/env python3
"""Stand-in for the WhatsApp gateway, an outside server that can't be had here.

Listens on 127.0.0.1 on the port given on its command line. A POST whose query string
carries a lead (apikey, name, mobile, email, ...) is accepted when it gives a mobile
number: it prints one line for the message and answers SUCCESS. Otherwise it answers
a one-line reason. Usage: python3 stubs/whatsapp_gateway.py PORT
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit


class Gateway(BaseHTTPRequestHandler):
    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        lead = {name: values[0] for name, values in parse_qs(urlsplit(self.path).query).items()}
        if lead.get("mobile", "").strip():
            print("accepted for %s: %s" % (lead["mobile"], lead), flush=True)
            answer = "SUCCESS"
        else:
            answer = "FAILED: no mobile number given for %s" % lead.get("name", "the lead")
        body = (answer + "\n").encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Gateway).serve_forever()
