# Stand-in for the licence service (AGLicensingService.svc): SOAP 1.1 over https, and it ALWAYS
# REFUSES. Authenticate answers false, ActivateLicense and ValidateLicense answer with error codes
# of AGLicensingErrorCodes (001 Common.cs), Generate and the other key operations the empty Guid.
# Usage: server.py CERT KEY PORTFILE -- serves on a free port of localhost and writes it to PORTFILE.
# Each request's SOAP body is appended, one a line, to requests.log in the working folder.
import os
import ssl
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

TEMPURI = "http://tempuri.org/"
CONTRACT = "http://schemas.datacontract.org/2004/07/AGLicensing"
ARRAYS = "http://schemas.microsoft.com/2003/10/Serialization/Arrays"
MIN_DATE = "0001-01-01T00:00:00"
EMPTY_GUID = "00000000-0000-0000-0000-000000000000"
LICENSE_NOT_FOUND, INVALID_AUTHENTICATION = -1, 4


def errors(*codes):
    items = "".join(f"<b:int>{c}</b:int>" for c in codes)
    return f'<a:Errors xmlns:b="{ARRAYS}">{items}</a:Errors>'


# Result per operation: (is a data contract, content). Data members are written in the alphabetical
# order in which the client's DataContractSerializer reads them.
ANSWERS = {
    "Authenticate": (False, "false"),
    "ActivateLicense": (True, errors(INVALID_AUTHENTICATION)
                        + f"<a:ExpiryDate>{MIN_DATE}</a:ExpiryDate><a:ID>{EMPTY_GUID}</a:ID>"),
    "ValidateLicense": (True, f"<a:ActivationDate>{MIN_DATE}</a:ActivationDate>"
                        + errors(LICENSE_NOT_FOUND, INVALID_AUTHENTICATION)
                        + f"<a:ExpiryDate>{MIN_DATE}</a:ExpiryDate><a:LicenseType>0</a:LicenseType>"),
    "Generate": (False, EMPTY_GUID),
    "CreateExpirdTrialLicense": (False, EMPTY_GUID),
    "Test_CreateOverActivationKeyTest_bydeviceid": (False, EMPTY_GUID),
    "Test_CreateOverActivationKeyTest_bykey": (False, EMPTY_GUID),
}


def result(action):
    is_contract, content = ANSWERS[action]
    names = f' xmlns:a="{CONTRACT}" xmlns:i="http://www.w3.org/2001/XMLSchema-instance"' if is_contract else ""
    return (f'<{action}Response xmlns="{TEMPURI}"><{action}Result{names}>{content}</{action}Result>'
            f'</{action}Response>')


def envelope(body):
    return f'<s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/"><s:Body>{body}</s:Body></s:Envelope>'


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        request = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        with open("requests.log", "ab") as log:
            log.write(request.replace(b"\n", b" ") + b"\n")
        action = self.headers.get("SOAPAction", "").strip('"').rsplit("/", 1)[-1]
        if action in ANSWERS:
            status = 200
            body = envelope(result(action))
        else:
            status = 500
            body = envelope('<s:Fault><faultcode>s:Client</faultcode>'
                            f'<faultstring>Unknown action {action}</faultstring></s:Fault>')
        data = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


def main(cert, key, portfile):
    server = ThreadingHTTPServer(("127.0.0.1", 0), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    # The handshake runs in each request's thread, so a silent client holds up no other.
    server.socket = context.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
    with open(portfile + ".tmp", "w") as f:
        f.write(str(server.server_address[1]))
    os.replace(portfile + ".tmp", portfile)
    server.serve_forever()


if __name__ == "__main__":
    main(*sys.argv[1:4])
