# Stand-in for the app's FTP file servers (files.example and the download servers): pyftpdlib, answering SIZE in ASCII mode as those servers do
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class Handler(FTPHandler):
    def ftp_SIZE(self, path):
        kind, self._current_type = self._current_type, 'i'
        try:
            return FTPHandler.ftp_SIZE(self, path)
        finally:
            self._current_type = kind


port, root, user, password = sys.argv[1:5]
Handler.authorizer = DummyAuthorizer()
Handler.authorizer.add_user(user, password, root, perm='elradfmw')
FTPServer(('127.0.0.1', int(port)), Handler).serve_forever()
