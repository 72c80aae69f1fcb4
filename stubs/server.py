#!/usr/bin/env python3
"""Stand-in for the installer's config and download server, bound to 127.0.0.1.

Usage: python3 stubs/server.py PORT

GET /getAppInfo?keyNames=K&gameCode=G&language=L answers from appinfo.json beside this file.
GET /files/NAME serves the background image, or a game archive that is zipped at start-up from
the folder named like the archive (x1.zip from stubs/x1/), with Range requests answered by 206.
"""
import io
import json
import os
import re
import sys
import zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

HERE = os.path.dirname(os.path.abspath(__file__))

with open(os.path.join(HERE, "appinfo.json"), encoding="utf-8") as f:
    APPS = json.load(f)


def zip_folder(folder):
    data = io.BytesIO()
    with zipfile.ZipFile(data, "w", zipfile.ZIP_DEFLATED) as archive:
        for root, _, names in os.walk(folder):
            for name in sorted(names):
                path = os.path.join(root, name)
                archive.write(path, os.path.relpath(path, folder))
    return data.getvalue()


FILES = {}
for keys in APPS.values():
    for app in keys.values():
        folder = os.path.join(HERE, os.path.splitext(app["gameZip"])[0])
        if not os.path.isdir(folder):
            sys.exit("server.py: %s is missing: build the game stand-in first" % folder)
        FILES[app["gameZip"]] = zip_folder(folder)
        with open(os.path.join(HERE, app["backgroundImage"]), "rb") as f:
            FILES[app["backgroundImage"]] = f.read()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def send(self, status, body, content_type, headers=()):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlparse(self.path)
        if url.path == "/getAppInfo":
            self.app_info(parse_qs(url.query))
        elif url.path.startswith("/files/") and url.path[7:] in FILES:
            self.file(FILES[url.path[7:]])
        else:
            self.send(404, b"not found", "text/plain")

    def app_info(self, query):
        key = query.get("keyNames", [""])[0]
        app = APPS.get(query.get("gameCode", [""])[0], {}).get(key)
        if app is None:
            answer = {"code": "e1001", "msg": "unknown gameCode or keyNames"}
        else:
            base = "http://%s/files/" % self.headers["Host"]
            answer = {"code": "e1000", "data": {key: {
                "backgroundImageUrl": base + app["backgroundImage"],
                "gameZipUrl": base + app["gameZip"],
                "gameVersion": app["gameVersion"],
                "exeFileName": app["exeFileName"],
                "textColorType": app["textColorType"],
                "isCustomInstallPath": app["isCustomInstallPath"],
            }}}
        self.send(200, json.dumps(answer).encode("utf-8"), "application/json")

    def file(self, body):
        headers = [("Accept-Ranges", "bytes")]
        match = re.fullmatch(r"bytes=(\d+)-(\d*)", self.headers.get("Range", ""))
        if match is None:
            self.send(200, body, "application/octet-stream", headers)
            return
        start = int(match.group(1))
        end = min(int(match.group(2) or len(body) - 1), len(body) - 1)
        if start > end:
            self.send(416, b"", "application/octet-stream", [("Content-Range", "bytes */%d" % len(body))])
            return
        headers.append(("Content-Range", "bytes %d-%d/%d" % (start, end, len(body))))
        self.send(206, body[start:end + 1], "application/octet-stream", headers)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
