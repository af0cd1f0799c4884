# SMTP receiver for the tests (Debian's python3-aiosmtpd): listens on 127.0.0.1:<port>, accepts any
# login, and writes each message it receives into <folder> as "login", "subject", then the body.
import email, email.policy, os, sys, threading
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

port, folder = int(sys.argv[1]), sys.argv[2]

class Writer:
    async def handle_DATA(self, server, session, envelope):
        msg = email.message_from_bytes(envelope.content, policy=email.policy.default)
        login = session.auth_data.login.decode() + ":" + session.auth_data.password.decode() if session.authenticated else ""
        name = os.path.join(folder, "%d.txt" % len(os.listdir(folder)))
        with open(name + ".part", "w") as f:
            f.write(login + "\n" + str(msg["Subject"]) + "\n" + msg.get_content())
        os.rename(name + ".part", name)
        return "250 OK"

def accept(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=True, auth_data=auth_data)

Controller(Writer(), hostname="127.0.0.1", port=port, authenticator=accept, auth_require_tls=False).start()
print("ready", flush=True)
threading.Event().wait()
