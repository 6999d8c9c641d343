#!/usr/bin/env python3
"""Stand-in for the feedback server that src/FeedbackSender.cs posts to (Help > Your Feedback
and the bug report form), which does not exist.

It listens on 127.0.0.1 (port 8125, or the first argument) and answers every POST with 200.
The program reaches it as its web proxy, through the environment:
    http_proxy=http://127.0.0.1:8125 mono Security.exe
Each submission's fields (source, email, subject, message) are URL-decoded, their XML escapes
undone, and printed as one JSON line; with a second argument they are also appended to that file.
"""
import html
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs


class FeedbackHandler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("ascii", "replace")
        fields = parse_qs(body, keep_blank_values=True)
        record = {"url": self.path}
        for name in ("source", "email", "subject", "message"):
            record[name] = html.unescape(fields.get(name, [""])[0])
        line = json.dumps(record)
        print(line, flush=True)
        if len(sys.argv) > 2:
            with open(sys.argv[2], "a") as log:
                log.write(line + "\n")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", "2")
        self.end_headers()
        self.wfile.write(b"OK")


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8125), FeedbackHandler).serve_forever()
