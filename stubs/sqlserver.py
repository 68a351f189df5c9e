#!/usr/bin/env python3
"""SQL Server 替身: a stand-in for SQL Server, for the tests and tries of Socket测试工具.
It speaks TDS 7.4 on 127.0.0.1:1433 to System.Data.SqlClient and keeps the data in sqlite3.

    python3 stubs/sqlserver.py [--db FILE] [seed.sql ...]

Loads ../src/Sql/schema.sql (relative to this file), then each seed file. Handles PRELOGIN (no TLS),
LOGIN7 (any user/password), SQL batch, RPC sp_executesql, transaction manager begin/commit/rollback
and attention. SQL rewriting: SELECT TOP n -> LIMIT n, N'..' -> '..', @Param names -> lower case.
Guids are stored as upper-case text, datetimes as 'YYYY-MM-DD HH:MM:SS.fff'.
"""
import argparse, itertools, os, re, socketserver, sqlite3, struct, sys, threading, uuid
from datetime import datetime, timedelta

SCHEMA = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'src', 'Sql', 'schema.sql')
DB = None                     # one shared sqlite connection
LOCK = threading.RLock()      # held for one statement batch, or by a connection for a whole transaction
TXID = itertools.count(1)
E1900, E0001 = datetime(1900, 1, 1), datetime(1, 1, 1)
COLLATION = bytes.fromhex('0904d00034')   # Latin1_General_CI_AS


# ---------- SQL text ----------
SQLRX = re.compile(r"(--[^\n]*|/\*.*?\*/|\[[^\]]*\]|(?:\bN)?'(?:[^']|'')*')|(@\w+)|\b(SELECT\s+)TOP\s*\(?\s*(\d+)\s*\)?",
                   re.I | re.S)   # comments, [names] and 'literals' are skipped (N'..' loses its N)

def rewrite(sql):
    limit = []
    def sub(m):
        if m.group(1):
            return m.group(1)[1:] if m.group(1)[:2] in ("N'", "n'") else m.group(1)
        if m.group(2):
            return m.group(2).lower()
        limit.append(m.group(4))
        return m.group(3)
    sql = SQLRX.sub(sub, sql).strip().rstrip(';')
    return sql + ('\nLIMIT ' + limit[0] if limit else '')

def split(sql):
    """Split a batch at ';' between whole statements (sqlite decides what is whole)."""
    out, cur = [], ''
    for piece in sql.split(';'):
        cur += piece + ';'
        if sqlite3.complete_statement(cur):
            out.append(cur)
            cur = ''
    return [s for s in out + [cur] if s.strip(' \t\r\n;')]

def fmt_dt(d):
    return f'{d:%Y-%m-%d %H:%M:%S}.{d.microsecond // 1000:03d}'


# ---------- tokens ----------
def bv(s):
    b = s.encode('utf-16-le'); return bytes([len(b) // 2]) + b

def usv(s):
    b = s.encode('utf-16-le'); return struct.pack('<H', len(b) // 2) + b

def tok(t, body):
    return bytes([t]) + struct.pack('<H', len(body)) + body

def envchange(typ, new, old):
    return tok(0xE3, bytes([typ]) + new + old)

def done(t, status, cmd, count):
    return struct.pack('<BHHQ', t, status, cmd, count)

ERRNO = {'no such table': 208, 'no such column': 207, 'UNIQUE constraint': 2627, 'syntax error': 102}

def error(e):
    msg = str(e)
    num = next((n for k, n in ERRNO.items() if k in msg), 50000)
    return tok(0xAA, struct.pack('<iBB', num, 1, 16) + usv(msg) + bv('sqlserver-stub') + bv('') + struct.pack('<i', 1))


# ---------- result columns: (kind, size) ----------
def decltypes(sql):
    """Declared column types of the tables named in the statement: {column: type}."""
    words, m = set(re.findall(r'\w+', sql.lower())), {}
    for (t,) in DB.execute("select name from sqlite_master where type='table'").fetchall():
        if t.lower() in words:
            for c in DB.execute(f'pragma table_info("{t}")').fetchall():
                m.setdefault(c[1].lower(), c[2].lower())
    return m

def coltype(decl, vals):
    d = decl or ''
    if 'uniqueidentifier' in d: return 'guid', 16
    if 'char' in d or 'text' in d:
        n = re.search(r'\((\d+)\)', d)
        return 'str', (2 * int(n.group(1)) if n and int(n.group(1)) <= 4000 else 0xFFFF)
    if 'date' in d: return 'dt', 8
    if 'bigint' in d: return 'int', 8
    if 'smallint' in d: return 'int', 2
    if 'tinyint' in d: return 'int', 1
    if 'int' in d: return 'int', 4
    if 'bit' in d: return 'bit', 1
    if any(k in d for k in ('float', 'real', 'decimal', 'numeric', 'money')): return 'float', 8
    vals = [v for v in vals if v is not None]          # no declared type: look at the values
    if vals and all(isinstance(v, int) for v in vals):
        return 'int', (4 if all(-2**31 <= v < 2**31 for v in vals) else 8)
    if vals and all(isinstance(v, (int, float)) for v in vals): return 'float', 8
    if vals and isinstance(vals[0], bytes): return 'bin', 8000
    return 'str', (0xFFFF if any(len(str(v)) > 4000 for v in vals) else 8000)

def typeinfo(k, n):
    if k == 'str': return b'\xe7' + struct.pack('<H', n) + COLLATION
    if k == 'bin': return b'\xa5' + struct.pack('<H', n)
    return bytes([{'guid': 0x24, 'int': 0x26, 'bit': 0x68, 'dt': 0x6F, 'float': 0x6D}[k], n])

def encode(k, n, v):
    if k in ('str', 'bin'):
        if v is None: return b'\xff' * (8 if n == 0xFFFF else 2)
        b = v if isinstance(v, bytes) else str(v).encode('utf-16-le')
        if n == 0xFFFF:   # PLP: total length, one chunk, terminator
            return struct.pack('<Q', len(b)) + (struct.pack('<I', len(b)) + b if b else b'') + b'\0\0\0\0'
        return struct.pack('<H', len(b)) + b
    if v is None: return b'\0'
    if k == 'int': return bytes([n]) + int(v).to_bytes(n, 'little', signed=n > 1)
    if k == 'bit': return b'\x01' + (b'\x01' if v else b'\x00')
    if k == 'float': return b'\x08' + struct.pack('<d', float(v))
    if k == 'guid': return b'\x10' + uuid.UUID(str(v)).bytes_le
    delta = datetime.fromisoformat(str(v)) - E1900            # datetime: days + 1/300 s
    days, ticks = delta.days, round((delta.seconds + delta.microseconds / 1e6) * 300)
    if ticks >= 300 * 86400: days, ticks = days + 1, 0
    return b'\x08' + struct.pack('<iI', days, ticks)

def resultset(sql, desc, rows):
    decl = decltypes(sql)
    cols = [coltype(decl.get(d[0].lower()), [r[i] for r in rows]) for i, d in enumerate(desc)]
    out = bytearray(b'\x81' + struct.pack('<H', len(cols)))
    for d, (k, n) in zip(desc, cols):
        out += struct.pack('<IH', 0, 1) + typeinfo(k, n) + bv(d[0])
    for r in rows:
        out += b'\xd1' + b''.join(encode(k, n, v) for (k, n), v in zip(cols, r))
    return out

CMDS = {'INSERT': 0xC3, 'UPDATE': 0xC5, 'DELETE': 0xC4}

def execute(sql, params, inproc):
    """Run a batch; returns (tokens, failed). Each statement ends with DONE (DONEINPROC in an RPC)."""
    out, t, stmts = bytearray(), (0xFF if inproc else 0xFD), split(sql)
    if not LOCK.acquire(timeout=30):
        return error('Lock request time out period exceeded.'), True
    try:
        for i, s in enumerate(stmts):
            more = 1 if inproc or i < len(stmts) - 1 else 0
            try:
                q = rewrite(s)
                cur = DB.execute(q, params)
                if cur.description:
                    rows = cur.fetchall()
                    out += resultset(q, cur.description, rows) + done(t, 0x10 | more, 0xC1, len(rows))
                else:
                    cmd = CMDS.get((re.sub(r'--[^\n]*|/\*.*?\*/', '', q, flags=re.S).split() or [''])[0].upper(), 0)
                    out += done(t, (0x10 if cmd else 0) | more, cmd, max(cur.rowcount, 0) if cmd else 0)
            except Exception as e:
                return out + error(e) + done(t, 0x02 | (1 if inproc else 0), 0, 0), True
        return (out or done(t, inproc, 0, 0)), False
    finally:
        LOCK.release()


# ---------- request parsing ----------
class Reader:
    def __init__(self, b, p=0): self.b, self.p = b, p
    def take(self, n):
        v = self.b[self.p:self.p + n]; self.p += n
        if len(v) < n: raise ValueError('truncated request')
        return v
    def u(self, f): return struct.unpack('<' + f, self.take(struct.calcsize(f)))[0]
    def bvarchar(self): return self.take(2 * self.u('B')).decode('utf-16-le')

def param(r):
    """One RPC parameter -> (name, python value)."""
    name = r.bvarchar(); r.u('B'); t = r.u('B')
    if t == 0xE7:                                   # NVARCHAR, maybe PLP (max)
        n = r.u('H'); r.take(5)
        if n == 0xFFFF:
            total, b = r.u('Q'), b''
            while total != 0xFFFFFFFFFFFFFFFF:
                c = r.u('I')
                if not c: break
                b += r.take(c)
            return name, None if total == 0xFFFFFFFFFFFFFFFF else b.decode('utf-16-le')
        ln = r.u('H')
        return name, None if ln == 0xFFFF else r.take(ln).decode('utf-16-le')
    if t not in (0x26, 0x68, 0x6F, 0x2A, 0x24):
        raise ValueError(f'unsupported parameter type 0x{t:02X} for {name}')
    scale = r.u('B'); b = r.take(r.u('B'))
    if not b: return name, None
    if t == 0x26: return name, int.from_bytes(b, 'little', signed=len(b) > 1)    # INTN
    if t == 0x68: return name, b[0]                                              # BITN
    if t == 0x24: return name, str(uuid.UUID(bytes_le=bytes(b))).upper()          # GUID
    if t == 0x6F:                                                                # DATETIMN
        if len(b) == 4:
            days, mins = struct.unpack('<HH', b); d = E1900 + timedelta(days=days, minutes=mins)
        else:
            days, ticks = struct.unpack('<iI', b); d = E1900 + timedelta(days=days, milliseconds=round(ticks * 10 / 3))
        return name, fmt_dt(d)
    tm = int.from_bytes(b[:-3], 'little')                                        # DATETIME2N
    d = E0001 + timedelta(days=int.from_bytes(b[-3:], 'little'), microseconds=round(tm * 10 ** 6 / 10 ** scale))
    return name, fmt_dt(d + timedelta(microseconds=500))


# ---------- one connection ----------
class Conn(socketserver.BaseRequestHandler):
    def handle(self):
        self.size, self.tx = 4096, 0
        handlers = {0x12: self.prelogin, 0x10: self.login, 0x01: self.batch, 0x03: self.rpc, 0x0E: self.tm,
                    0x06: lambda data: done(0xFD, 0x20, 0, 0)}
        try:
            while True:
                typ, status, data = self.recv()
                if status & 0x08 and self.tx:      # reset connection: drop an open transaction
                    self.end_tx('ROLLBACK')
                if typ not in handlers:
                    raise EOFError
                self.send(handlers[typ](data))
        except (OSError, EOFError):
            pass
        finally:
            if self.tx:
                self.end_tx('ROLLBACK')

    def exact(self, n):
        b = b''
        while len(b) < n:
            c = self.request.recv(n - len(b))
            if not c: raise EOFError
            b += c
        return b

    def recv(self):
        data, first = b'', None
        while True:
            h = self.exact(8)
            data += self.exact(struct.unpack('>H', h[2:4])[0] - 8)
            first = first or h
            if h[1] & 1:
                return first[0], first[1], data

    def send(self, out):
        step = self.size - 8
        parts = [out[i:i + step] for i in range(0, len(out), step)] or [b'']
        for i, c in enumerate(parts):
            last = 1 if i == len(parts) - 1 else 0
            self.request.sendall(struct.pack('>BBHHBB', 4, last, len(c) + 8, 51, (i + 1) % 256, 0) + c)

    def prelogin(self, data):
        opts = [(0, bytes([16, 0, 0x0F, 0xA0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
        head, body, off = b'', b'', 5 * len(opts) + 1
        for t, v in opts:
            head += struct.pack('>BHH', t, off + len(body), len(v)); body += v
        return head + b'\xff' + body

    def login(self, data):
        size = min(max(struct.unpack_from('<I', data, 8)[0], 512), 32767)
        off, n = struct.unpack_from('<HH', data, 68)
        db = data[off:off + 2 * n].decode('utf-16-le') or 'master'
        ack = tok(0xAD, b'\x01' + bytes([0x74, 0, 0, 4]) + bv('Microsoft SQL Server') + bytes([16, 0, 0x0F, 0xA0]))
        out = (envchange(1, bv(db), bv('master')) + envchange(7, b'\x05' + COLLATION, b'\x00') + ack
               + envchange(4, bv(str(size)), bv(str(self.size))) + done(0xFD, 0, 0, 0))
        self.size = size
        return out

    def batch(self, data):
        return execute(data[struct.unpack_from('<I', data)[0]:].decode('utf-16-le'), {}, False)[0]

    def rpc(self, data):
        r = Reader(data, struct.unpack_from('<I', data)[0])
        n = r.u('H')
        proc = r.u('H') if n == 0xFFFF else r.take(2 * n).decode('utf-16-le')
        r.u('H')
        try:
            if proc != 10 and str(proc).lower().split('.')[-1].strip('[]') != 'sp_executesql':
                raise ValueError(f"Could not find stored procedure '{proc}'.")
            ps = []
            while r.p < len(data):
                ps.append(param(r))
            values = {k.lstrip('@').lower(): v for k, v in ps[2:]}
            out, failed = execute(ps[0][1], values, True)
        except Exception as e:
            out, failed = error(e) + done(0xFF, 0x03, 0, 0), True
        return out + b'\x79' + struct.pack('<i', 0) + done(0xFE, 0x02 if failed else 0, 0, 0)

    def tm(self, data):
        r = Reader(data, struct.unpack_from('<I', data)[0])
        req = r.u('H')
        try:
            if req == 5:                                   # begin
                if self.tx: raise ValueError('A transaction is already open on this connection.')
                if not LOCK.acquire(timeout=30): raise ValueError('Lock request time out period exceeded.')
                try:
                    DB.execute('BEGIN')
                except Exception:
                    LOCK.release(); raise
                self.tx = next(TXID)
                env = envchange(8, b'\x08' + struct.pack('<Q', self.tx), b'\x00')
            elif req in (7, 8):                            # commit, rollback
                if not self.tx: raise ValueError('The COMMIT/ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.')
                old = self.tx
                self.end_tx('COMMIT' if req == 7 else 'ROLLBACK')
                env = envchange(9 if req == 7 else 10, b'\x00', b'\x08' + struct.pack('<Q', old))
            else:
                raise ValueError(f'unsupported transaction manager request {req}')
            return env + done(0xFD, 0, 0, 0)
        except Exception as e:
            return error(e) + done(0xFD, 0x02, 0, 0)

    def end_tx(self, how):
        try:
            if DB.in_transaction: DB.execute(how)
        finally:
            self.tx = 0
            LOCK.release()


def load(path, skip_existing):
    with open(path, encoding='utf-8-sig') as f:
        stmts = split(f.read())
    errors = []
    for s in stmts:
        try:
            DB.execute(rewrite(s))
        except sqlite3.Error as e:
            if not (skip_existing and 'already exists' in str(e)):
                errors.append(str(e))
    if errors:   # e.g. seed rows already in a --db file
        print(f'{path}: {len(errors)} of {len(stmts)} statements failed, first: {errors[0]}', file=sys.stderr)


def main():
    global DB
    ap = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    ap.add_argument('--db', default=':memory:', help='sqlite file to keep the data in (default: in memory)')
    ap.add_argument('seeds', nargs='*', help='seed .sql files run after the schema')
    a = ap.parse_args()
    DB = sqlite3.connect(a.db, check_same_thread=False, isolation_level=None)
    DB.create_function('getdate', 0, lambda: fmt_dt(datetime.now()))
    DB.create_function('newid', 0, lambda: str(uuid.uuid4()).upper())
    load(SCHEMA, True)
    for s in a.seeds:
        load(s, False)
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    srv = socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Conn)
    print(f'sqlserver stand-in listening on 127.0.0.1:1433 (db {a.db})', flush=True)
    try:
        srv.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == '__main__':
    main()
