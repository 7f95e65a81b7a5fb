# Stand-in for the vendor's ads download server (www.downloads.example), which can't be had here:
# serves this folder by the request's path, whatever the host. The program reaches it through
# http_proxy=http://127.0.0.1:PORT. Start: python3 stubs/ads-server/serve.py PORT
import functools, http.server, os, sys, urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
    def do_GET(self):
        self.path = urllib.parse.urlsplit(self.path).path
        super().do_GET()


folder = os.path.dirname(os.path.abspath(__file__))
server = http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), functools.partial(Handler, directory=folder))
server.serve_forever()
