#!/usr/bin/env python3
"""A client run of the language server (and, with --debug, of the debug adapter): writes the framed JSON-RPC
messages an editor sends, prints what comes back. Run after `dotnet build PlsqlTools.slnx` from the checkout root:
    python3 003_calvavo/examples/lsp_demo.py [--debug] [server arguments, e.g. -EnableLogging true -LogFile ls.log]"""
import atexit, json, os, queue, shutil, subprocess, sys, tempfile, threading

ROOT = os.path.dirname(os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
DEBUG = "--debug" in sys.argv
SERVER_ARGS = [a for a in sys.argv[1:] if a != "--debug"]
WIDTH = int(os.environ.get("WIDTH", "400"))


class Endpoint:
    """Content-Length framed JSON over a process's stdin/stdout (LSP and DAP frame alike)."""

    def __init__(self, name, dll, args=()):
        self.name, self.seq, self.inbox, self.lock = name, 0, queue.Queue(), threading.Lock()
        self.proc = subprocess.Popen(["dotnet", os.path.join(ROOT, dll), *args], stdin=subprocess.PIPE, stdout=subprocess.PIPE)
        atexit.register(lambda: self.proc.poll() is None and self.proc.kill())
        threading.Thread(target=self.read, daemon=True).start()

    def read(self):
        while True:
            length = 0
            while (line := self.proc.stdout.readline()) not in (b"\r\n", b""):
                if line.lower().startswith(b"content-length:"):
                    length = int(line.split(b":")[1])
            if not line:
                return
            message = json.loads(self.proc.stdout.read(length))
            if str(message.get("id", "")).startswith("ack"):
                continue  # the answers to the acknowledgements below
            self.show(message)
            self.inbox.put(message)
            p = message.get("params") or {}
            if p.get("messageId") and message.get("method", "").startswith("script/execution"):
                # batched messages and data wait for the client's acknowledgement
                self.send({"jsonrpc": "2.0", "id": "ack" + p["messageId"], "method": "script/acknowledgeMessage",
                           "params": {k: p[k] for k in ("ownerUri", "executionId", "messageId")}})

    def show(self, message):
        items = (message.get("params") or {}).get("messageList")
        if items:  # a script's output: the messages and the rows
            for item in items:
                print(f"{self.name} <- {message['method']}: {item.get('message') or item.get('queryResult', {}).get('rows')}", flush=True)
            return
        text = json.dumps(message)
        print(f"{self.name} <- {text[:WIDTH]}{' ...' if len(text) > WIDTH else ''}", flush=True)

    def send(self, message):
        body = json.dumps(message).encode()
        with self.lock:
            self.proc.stdin.write(b"Content-Length: %d\r\n\r\n%s" % (len(body), body))
            self.proc.stdin.flush()

    def request(self, method, params=None):
        self.seq += 1
        if self.name == "LS":
            self.send({"jsonrpc": "2.0", "id": self.seq, "method": method, "params": params})
            return self.wait(lambda m, s=str(self.seq): str(m.get("id")) == s and "method" not in m)
        self.send({"seq": self.seq, "type": "request", "command": method, "arguments": params or {}})
        return self.wait(lambda m, s=self.seq: m.get("request_seq") == s)

    def notify(self, method, params):
        self.send({"jsonrpc": "2.0", "method": method, "params": params})

    def wait(self, match, timeout=60):
        """Takes the messages until one matches; returns it."""
        while not match(m := self.inbox.get(timeout=timeout)):
            pass
        return m

    def event(self, name, timeout=60):
        return self.wait(lambda m: m.get("method") == name or m.get("event") == name, timeout)


# the sample database of the stand-in, copied so that the checkout stays as it is
tns = tempfile.mkdtemp(prefix="hrdb")
shutil.copy(os.path.join(ROOT, "stubs/OracleDb/tnsnames.ora"), tns)
shutil.copytree(os.path.join(ROOT, "stubs/OracleDb/SampleDb"), os.path.join(tns, "SampleDb"), ignore=shutil.ignore_patterns("*.db"))
script = os.path.join(tns, "demo.sql")
uri = "file://" + script
text = ("DEFINE dept = 10\n"
        "SELECT employee_id, last_name FROM employees WHERE department_id = &dept ORDER BY 1;\n"
        "BEGIN\n  DBMS_OUTPUT.PUT_LINE('Hello from PL/SQL');\nEND;\n/\n"
        "SELECT * FROM hr.employees.")
open(script, "w").write(text)

ls = Endpoint("LS", "003_calvavo/bin/Debug/net10.0/LanguageServer.dll", SERVER_ARGS)
ls.request("initialize", {"processId": os.getpid(), "rootUri": "file://" + tns, "capabilities": {}})
ls.notify("initialized", {})
ls.notify("textDocument/didOpen", {"textDocument": {"uri": uri, "languageId": "oraclesql", "version": 1, "text": text}})
ls.request("connection/connect", {"ownerUri": uri, "type": "Default", "connectionAttributes":
           {"dataSource": "HRDB", "userID": "hr", "password": "hr", "tnsAdmin": tns}})
ls.event("connection/connectionComplete")
ls.event("textDocument/intelliSenseReady")
ls.request("script/execute", {"ownerUri": uri, "executionId": "1", "executionMode": "Selection",
           "selection": {"startLine": 0, "startColumn": 0, "endLine": 5, "endColumn": 1}})
ls.event("script/executionFinished")
ls.request("dataExplorer/getObjects", {"ownerUri": uri, "type": "TABLE",
           "restrictions": [{"m_vRestrictionType": "Owner", "m_vRestriction": "HR"}]})
ls.request("dataExplorer/fetchSource", {"ownerUri": uri, "objectType": "PACKAGE", "objectName": "EMP_PKG", "schemaName": "HR"})
caret = {"startLine": 6, "startColumn": 27, "endLine": 6, "endColumn": 27}  # after "SELECT * FROM hr.employees."
ls.request("intelliSense/getTokens", {"uri": uri, "line": 6, "column": 27, "source": "AutoComplete",
           "scriptExecuteParams": {"ownerUri": uri, "executionId": "tokens", "executionMode": "Selection", "selection": caret}})

if DEBUG:
    # the debug adapter listens for the database's JDWP connection; the port reaches the client in a calvavo event
    da = Endpoint("DA", "002_backend/bin/Debug/net10.0/PlsqlDebugAdapter.dll", ["-EnableLogging", "false"])
    da.request("initialize", {"adapterID": "plsql", "linesStartAt1": True})
    da.request("launch", {"jdwp_address": "127.0.0.1", "jdwp_startPort": 47100, "jdwp_endPort": 47199})
    port = da.event("calvavo")["body"]["port"]
    da.request("setBreakpoints", {"source": {"path": "L$Oracle/Procedure/HR/ADD_DEPARTMENT;"}, "breakpoints": [{"line": 7}]})
    ls.request("dataExplorer/runCodeObject", {"ownerUri": uri, "connectionUri": uri, "executionId": "2", "schemaName": "HR",
               "objectName": "ADD_DEPARTMENT", "objectType": "PROCEDURE", "isDebug": True, "debugHostIP": "127.0.0.1", "debugPort": port})
    ls.event("script/executionStarted")  # the server has called DBMS_DEBUG_JDWP.CONNECT_TCP and waits for the client
    da.request("configurationDone")
    ls.request("plsqlDebug/startBlockExecution", {"connectionUri": uri})
    inputs = ls.event("script/userinputRequired")["params"]  # the procedure's parameters: give P_NAME, keep the default of P_LOCATION
    inputs["inputVariables"][0].update(value="Research", useNullValueForBinding=False)
    inputs["inputVariables"][1].update(useDefaultValueForBinding=True)
    ls.request("script/consumeUserInput", inputs)
    frame_thread = da.event("stopped")["body"]["threadId"]
    da.request("stackTrace", {"threadId": frame_thread})
    da.request("continue", {"threadId": frame_thread})
    ls.event("script/executionFinished")
    da.request("disconnect")
    ls.request("script/execute", {"ownerUri": uri, "executionId": "3", "executionMode": "File", "parseInlineScript": True,
               "inlineScript": "SELECT department_name, location FROM departments WHERE department_id = 30;"})
    ls.event("script/executionFinished")

ls.request("shutdown")
ls.notify("exit", None)
print("LS exit code", ls.proc.wait(timeout=30))
