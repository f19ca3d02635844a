#!/usr/bin/env python3
# Stands in for the vendor's licence service that src/MyClass/HttpHelper.cs talks to.
# It answers the same protocol (form posts to verify_pc and reg_pc, JSON answers) on 127.0.0.1
# and always refuses: every check says "not licensed", every registration fails with a message.
# Usage: python3 licence_service.py [port]   (default 8765)
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

ANSWERS = {
    "verify_pc": {"result": 0, "msg": "This computer is not licensed."},
    "reg_pc": {"result": 0, "msg": "Registration failed: the serial number is not valid."},
}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        answer = ANSWERS.get(self.path.split("?")[0].rstrip("/").rsplit("/", 1)[-1])
        if answer is None:
            self.send_error(404)
            return
        body = json.dumps(answer).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
    print("licence service (always refuses) on http://127.0.0.1:%d/" % port)
    HTTPServer(("127.0.0.1", port), Handler).serve_forever()
