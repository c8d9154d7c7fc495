"""Stand-in for the mail server that Qrcode_Controler.SendMail reaches: a small SMTP server on
loopback that offers STARTTLS, accepts AUTH only for the one user and password it is given, and
stores each message it receives in a Maildir folder.

Usage: /usr/bin/python3 smtp_server.py HOST PORT USER PASSWORD MAILDIR CERT.pem KEY.pem
"""
import ssl
import sys
import threading

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

host, port, user, password, maildir, cert, key = sys.argv[1:]
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
# Mono's SmtpClient negotiates TLS 1.0 only.
context.minimum_version = ssl.TLSVersion.TLSv1
context.set_ciphers('DEFAULT:@SECLEVEL=0')
context.load_cert_chain(cert, key)


def authenticate(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=auth_data.login == user.encode()
                      and auth_data.password == password.encode(), handled=False)


Controller(Mailbox(maildir), hostname=host, port=int(port), tls_context=context, require_starttls=True,
           authenticator=authenticate, auth_required=True).start()
threading.Event().wait()
