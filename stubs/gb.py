# Stand-in for the ap-pro.ru guestbook, on 127.0.0.1:PORT: python3 stubs/gb.py PORT.
# The program reaches it through http_proxy=http://127.0.0.1:PORT.
import sys, urllib.parse as up
from http.server import BaseHTTPRequestHandler, HTTPServer
entries = []

class Guestbook(BaseHTTPRequestHandler):
    def reply(self, body=b''):
        self.send_response(200)
        self.send_header('Content-Length', len(body))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        form = up.parse_qs(self.rfile.read(int(self.headers['Content-Length'])).decode())
        entries.insert(0, (len(entries) + 1, form['name'][0], form['message'][0]))
        self.reply()

    def do_GET(self):
        self.reply(''.join('<p id="entryID%d" onclick="toUmane(\'%s\')"><span class="messageChatMess">%s</span>\n' % e for e in entries).encode())

HTTPServer(('127.0.0.1', int(sys.argv[1])), Guestbook).serve_forever()
