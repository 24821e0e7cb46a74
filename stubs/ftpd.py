# Stand-in for the app's FTP file servers (files.example and the download servers): pyftpdlib, answering SIZE in ASCII mode and making a nested MKD's parents as those servers do
import os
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

    def ftp_MKD(self, path):
        os.makedirs(os.path.dirname(path), exist_ok=True)
        return FTPHandler.ftp_MKD(self, path)


port, root = sys.argv[1:3]
Handler.authorizer = DummyAuthorizer()
for user, password in zip(sys.argv[3::2], sys.argv[4::2]):
    Handler.authorizer.add_user(user, password, root, perm='elradfmw')
FTPServer(('127.0.0.1', int(port)), Handler).serve_forever()
