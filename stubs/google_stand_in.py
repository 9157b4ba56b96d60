#!/usr/bin/env python3
"""Stand-in for the Google servers ShutdownBuddy calls, listening on 127.0.0.1 only.

- GET  /exec: the Apps Script endpoint that hands out the OAuth client values.
- GET  /auth: the consent page; approves at once and redirects to redirect_uri with a code.
- POST /token: the OAuth token endpoint (authorization_code and refresh_token grants).
- POST /gmail/v1/users/me/messages/send: the Gmail API; stores each message as an .eml file.
Its client values, codes and tokens are kept in google.json and the sent messages in outbox/,
both in $SHUTDOWNBUDDY_STUBS_STATE (/tmp/shutdownbuddy-stubs unless set).
Usage: google_stand_in.py [PORT]  (8765 unless given)
"""
import base64, gzip, json, os, secrets, sys, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlencode, urlsplit

STATE = os.environ.get("SHUTDOWNBUDDY_STUBS_STATE", "/tmp/shutdownbuddy-stubs")
STATE_FILE = os.path.join(STATE, "google.json")
OUTBOX = os.path.join(STATE, "outbox")
SCOPE = "https://www.googleapis.com/auth/gmail.send"


def load_state():
    if os.path.exists(STATE_FILE):
        with open(STATE_FILE) as f:
            return json.load(f)
    return {"client_id": secrets.token_hex(8) + ".apps.localhost", "client_secret": secrets.token_urlsafe(18),
            "codes": [], "refresh_tokens": [], "access_tokens": {}}


state = load_state()


def save_state():
    os.makedirs(STATE, exist_ok=True)
    with open(STATE_FILE, "w") as f:
        json.dump(state, f)


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, headers=()):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path == "/exec":
            self.answer(200, {"installed": {"client_id": state["client_id"], "client_secret": state["client_secret"]}})
        elif url.path == "/auth" and query.get("client_id") == state["client_id"] and "redirect_uri" in query:
            code = secrets.token_urlsafe(12)
            state["codes"].append(code)
            save_state()
            self.answer(302, {}, [("Location", query["redirect_uri"] + "?" + urlencode({"code": code}))])
        else:
            self.answer(404, {"error": "not_found"})

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.headers.get("Content-Encoding") == "gzip":
            data = gzip.decompress(data)
        path = urlsplit(self.path).path
        if path == "/token":
            self.token({k: v[0] for k, v in parse_qs(data.decode()).items()})
        elif path == "/gmail/v1/users/me/messages/send":
            self.send_message(json.loads(data))
        else:
            self.answer(404, {"error": "not_found"})

    def token(self, form):
        if (form.get("client_id"), form.get("client_secret")) != (state["client_id"], state["client_secret"]):
            return self.answer(401, {"error": "invalid_client"})
        grant = form.get("grant_type")
        if grant == "authorization_code" and form.get("code") in state["codes"]:
            state["codes"].remove(form["code"])
            refresh_token = secrets.token_urlsafe(24)
            state["refresh_tokens"].append(refresh_token)
        elif grant == "refresh_token" and form.get("refresh_token") in state["refresh_tokens"]:
            refresh_token = None
        else:
            return self.answer(400, {"error": "invalid_grant"})
        access_token = secrets.token_urlsafe(24)
        state["access_tokens"][access_token] = time.time() + 3600
        save_state()
        body = {"access_token": access_token, "token_type": "Bearer", "expires_in": 3600, "scope": SCOPE}
        if refresh_token:
            body["refresh_token"] = refresh_token
        self.answer(200, body)

    def send_message(self, message):
        auth = self.headers.get("Authorization", "")
        if not auth.startswith("Bearer ") or state["access_tokens"].get(auth[7:], 0) < time.time():
            return self.answer(401, {"error": {"code": 401, "message": "Invalid Credentials"}})
        raw = message["raw"]
        eml = base64.urlsafe_b64decode(raw + "=" * (-len(raw) % 4))
        message_id = secrets.token_hex(8)
        os.makedirs(OUTBOX, exist_ok=True)
        with open(os.path.join(OUTBOX, message_id + ".eml"), "wb") as f:
            f.write(eml)
        self.answer(200, {"id": message_id, "threadId": message_id, "labelIds": ["SENT"]})


if __name__ == "__main__":
    save_state()
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8765), Handler).serve_forever()
