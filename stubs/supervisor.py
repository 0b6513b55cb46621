#!/usr/bin/env python3
# Stand-in for the supervisor, a host this project does not rebuild: it serves only the page that
# DB2XML.checkPotentialModbusConflictSupervisorSettings asks for, getModbusConfigurationStatus.php,
# answering { "keypadStatus":"STATUS" } with the status given at start. Any other path is 404.
# Usage: python3 stubs/supervisor.py PORT STATUS  (PORT 0 takes any free port; the port is printed,
# then one line for each request served).
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlparse

STATUS = sys.argv[2]


class Supervisor(BaseHTTPRequestHandler):
    def do_GET(self):
        print("GET " + self.path, flush=True)
        if urlparse(self.path).path != "/getModbusConfigurationStatus.php":
            self.send_error(404)
            return
        body = ('{ "keypadStatus":"%s" }' % STATUS).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


server = HTTPServer(("127.0.0.1", int(sys.argv[1])), Supervisor)
print(server.server_address[1], flush=True)
server.serve_forever()
