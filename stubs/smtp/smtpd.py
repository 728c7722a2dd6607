#!/usr/bin/python3
"""Stand-in for the mail server the site sends through (Office 365 in production): an SMTP server on 127.0.0.1
that accepts any login and keeps each message as a .eml file in a folder, for a test or a person to read.

    /usr/bin/python3 stubs/smtp/smtpd.py PORT FOLDER   (Debian's python3-aiosmtpd)
"""
import os
import sys
import time

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult


class KeepMessages:
    def __init__(self, folder):
        self.folder = folder
        os.makedirs(folder, exist_ok=True)

    async def handle_DATA(self, server, session, envelope):
        name = "%d-%d.eml" % (time.time() * 1000000, os.getpid())
        with open(os.path.join(self.folder, name), "wb") as f:
            f.write(b"X-Envelope-To: " + ", ".join(envelope.rcpt_tos).encode() + b"\r\n")
            f.write(envelope.original_content)
        return "250 OK"


def accept_any_login(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=True)


if __name__ == "__main__":
    port, folder = int(sys.argv[1]), sys.argv[2]
    controller = Controller(KeepMessages(folder), hostname="127.0.0.1", port=port,
                            authenticator=accept_any_login, auth_require_tls=False)
    controller.start()
    try:
        while True:
            time.sleep(3600)
    finally:
        controller.stop()
