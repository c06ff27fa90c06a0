# Stand-in for a Power Automate flow's HTTP trigger (the URL a list's flow callback names): answers each
# POST with 202 Accepted and keeps what it got, one JSON line {"path", "body"} per request appended to
# DIR/posts.jsonl (the body parsed when it is JSON, else as text).
# Usage: server.py DIR -- serves on a free port of localhost and writes it to DIR/port.
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        text = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        try:
            body = json.loads(text)
        except ValueError:
            body = text
        with open(os.path.join(self.server.folder, "posts.jsonl"), "a") as f:
            f.write(json.dumps({"path": self.path, "body": body}) + "\n")
        self.send_response(202)
        self.send_header("Content-Length", "0")
        self.end_headers()

    def log_message(self, format, *args):
        pass


def main(folder):
    server = ThreadingHTTPServer(("127.0.0.1", 0), Handler)
    server.folder = folder
    with open(os.path.join(folder, "port.tmp"), "w") as f:
        f.write(str(server.server_address[1]))
    os.replace(os.path.join(folder, "port.tmp"), os.path.join(folder, "port"))
    server.serve_forever()


if __name__ == "__main__":
    main(sys.argv[1])
