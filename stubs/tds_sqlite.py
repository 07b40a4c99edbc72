#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, not the real server.

Speaks as much TDS 7.4 as System.Data.SqlClient needs for PDB (pre-login without encryption,
login, SQL batches, begin/commit/rollback) and hands every statement to SQLite, which does the
real work on one database file. Usage: tds_sqlite.py PORT DATABASE_FILE
"""
import ctypes
import ctypes.util
import datetime
import decimal
import socketserver
import struct
import sys

lib = ctypes.CDLL(ctypes.util.find_library('sqlite3') or 'libsqlite3.so.0')
P, I, S = ctypes.c_void_p, ctypes.c_int, ctypes.c_char_p
for name, res, args in [('open', I, [S, ctypes.POINTER(P)]), ('busy_timeout', I, [P, I]),
                        ('prepare_v2', I, [P, P, I, ctypes.POINTER(P), ctypes.POINTER(P)]),
                        ('step', I, [P]), ('finalize', I, [P]), ('close', I, [P]), ('changes', I, [P]),
                        ('get_autocommit', I, [P]),
                        ('errmsg', S, [P]), ('column_count', I, [P]), ('column_name', S, [P, I]),
                        ('column_decltype', S, [P, I]), ('column_type', I, [P, I]),
                        ('column_int64', ctypes.c_int64, [P, I]), ('column_double', ctypes.c_double, [P, I]),
                        ('column_text', S, [P, I])]:
    fn = getattr(lib, 'sqlite3_' + name)
    fn.restype, fn.argtypes = res, args

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20
EPOCH = datetime.datetime(1900, 1, 1)


def b_varchar(text):
    data = text.encode('utf-16-le')
    return bytes([len(data) // 2]) + data


def env_change(kind, new, old):
    body = bytes([kind]) + new + old
    return b'\xe3' + struct.pack('<H', len(body)) + body


def done(status, count=0, command=0):
    return struct.pack('<BHHQ', 0xFD, status, command, count)


def error(message):
    text = message.encode('utf-16-le')
    body = struct.pack('<iBBH', 50000, 1, 16, len(text) // 2) + text + b_varchar('') + b_varchar('') + struct.pack('<i', 1)
    return b'\xaa' + struct.pack('<H', len(body)) + body


def column_kind(decltype):
    """The TDS type a column is sent as, from its declared SQLite type."""
    decl = (decltype or b'').decode().upper()
    for words, kind in [(('BIGINT',), 'bigint'), (('INT',), 'int'), (('DECIMAL', 'NUMERIC', 'MONEY'), 'money'),
                        (('FLOAT', 'REAL', 'DOUBLE'), 'float'), (('DATE',), 'datetime')]:
        if any(word in decl for word in words):
            return kind
    return 'nvarchar'


TYPE_INFO = {'int': b'\x26\x04', 'bigint': b'\x26\x08', 'money': b'\x6e\x08', 'float': b'\x6d\x08',
             'datetime': b'\x6f\x08', 'nvarchar': b'\xe7\x40\x1f' + COLLATION}


def parse_datetime(text):
    try:
        return datetime.datetime.fromisoformat(text)
    except ValueError:
        return datetime.datetime.strptime(text, '%m/%d/%Y %H:%M:%S')


def value(stmt, i, kind):
    """One column of the current row in its TDS form; NULL as a zero length."""
    if lib.sqlite3_column_type(stmt, i) == 5:
        return b'\xff\xff' if kind == 'nvarchar' else b'\x00'
    if kind == 'int':
        return struct.pack('<Bi', 4, lib.sqlite3_column_int64(stmt, i))
    if kind == 'bigint':
        return struct.pack('<Bq', 8, lib.sqlite3_column_int64(stmt, i))
    if kind == 'float':
        return struct.pack('<Bd', 8, lib.sqlite3_column_double(stmt, i))
    text = lib.sqlite3_column_text(stmt, i).decode('utf-8', 'replace')
    if kind == 'money':
        money = int(decimal.Decimal(text) * 10000)
        return struct.pack('<BiI', 8, money >> 32, money & 0xFFFFFFFF)
    if kind == 'datetime':
        delta = parse_datetime(text) - EPOCH
        return struct.pack('<BiI', 8, delta.days, round((delta.seconds + delta.microseconds / 1e6) * 300))
    data = text.encode('utf-16-le')
    return struct.pack('<H', len(data)) + data


class Session(socketserver.BaseRequestHandler):
    def handle(self):
        self.db = P()
        lib.sqlite3_open(DATABASE.encode(), ctypes.byref(self.db))
        lib.sqlite3_busy_timeout(self.db, 5000)
        self.transaction = 0
        try:
            while True:
                kind, status, payload = self.receive()
                if kind is None:
                    return
                if status & 0x08 and not lib.sqlite3_get_autocommit(self.db):  # a pooled connection is reset
                    self.execute('rollback')
                self.send(self.answer(kind, payload))
        finally:
            lib.sqlite3_close(self.db)

    def receive(self):
        payload = b''
        while True:
            header = self.read(8)
            if header is None:
                return None, 0, b''
            kind, status, length = struct.unpack('>BBH', header[:4])
            payload += self.read(length - 8) or b''
            if status & 0x01:
                return kind, status, payload

    def read(self, count):
        data = b''
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, tokens):
        size = 4096 - 8
        for start in range(0, max(len(tokens), 1), size):
            chunk = tokens[start:start + size]
            last = start + size >= len(tokens)
            self.request.sendall(struct.pack('>BBHHBB', 0x04, 1 if last else 0, len(chunk) + 8, 0, 1, 0) + chunk)

    def answer(self, kind, payload):
        if kind == 0x12:  # pre-login: version, encryption not supported, instance ok, no MARS
            options, data = [(0, bytes([11, 0, 0, 0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (4, b'\x00')], b''
            offset = len(options) * 5 + 1
            table = b''
            for token, option in options:
                table += struct.pack('>BHH', token, offset + len(data), len(option))
                data += option
            return table + b'\xff' + data
        if kind == 0x10:  # login
            ack = b'\x01\x74\x00\x00\x04' + b_varchar('SQLite') + bytes([11, 0, 0, 0])
            return (b'\xad' + struct.pack('<H', len(ack)) + ack + env_change(1, b_varchar('POS'), b_varchar('master'))
                    + env_change(7, b'\x05' + COLLATION, b'\x00') + env_change(4, b_varchar('4096'), b_varchar('4096'))
                    + done(0))
        if kind == 0x06:  # attention
            return done(DONE_ATTN)
        body = payload[struct.unpack('<I', payload[:4])[0]:]  # after ALL_HEADERS
        if kind == 0x01:
            return self.batch(body.decode('utf-16-le'))
        if kind == 0x0E:
            return self.transaction_request(struct.unpack('<H', body[:2])[0])
        return error('request type %d is not supported' % kind) + done(DONE_ERROR)

    def transaction_request(self, request):
        """Begin (5), commit (7) or rollback (8), with the descriptor SqlClient keeps for it."""
        if request not in (5, 7, 8):
            return error('transaction request %d is not supported' % request) + done(DONE_ERROR)
        failure = self.execute({5: 'begin', 7: 'commit', 8: 'rollback'}[request])
        if failure and request != 8:  # a rollback after a failed statement may find none open
            return error(failure) + done(DONE_ERROR)
        self.transaction += request == 5
        descriptor = b'\x08' + struct.pack('<q', self.transaction)
        if request == 5:
            return env_change(8, descriptor, b'\x00') + done(0)
        return env_change(request + 2, b'\x00', descriptor) + done(0)

    def execute(self, sql):
        """Runs a statement that yields no rows; answers SQLite's message on failure."""
        results = self.run(sql)
        return results if isinstance(results, str) else None

    def run(self, sql):
        """Runs every statement of a batch; answers its results, or SQLite's message on failure."""
        buffer = ctypes.create_string_buffer(sql.encode())
        position, results = ctypes.addressof(buffer), []
        end = position + len(buffer) - 1
        while position < end:
            stmt, tail = P(), P()
            if lib.sqlite3_prepare_v2(self.db, position, -1, ctypes.byref(stmt), ctypes.byref(tail)):
                return lib.sqlite3_errmsg(self.db).decode()
            position = tail.value
            if not stmt.value:
                continue
            try:
                count = lib.sqlite3_column_count(stmt)
                kinds = [column_kind(lib.sqlite3_column_decltype(stmt, i)) for i in range(count)]
                names = [lib.sqlite3_column_name(stmt, i).decode() for i in range(count)]
                rows = []
                while True:
                    rc = lib.sqlite3_step(stmt)
                    if rc != 100:
                        break
                    rows.append(b'\xd1' + b''.join(value(stmt, i, kinds[i]) for i in range(count)))
                if rc != 101:
                    return lib.sqlite3_errmsg(self.db).decode()
                results.append((kinds, names, rows) if count else lib.sqlite3_changes(self.db))
            except ValueError as e:
                return str(e)
            finally:
                lib.sqlite3_finalize(stmt)
        return results

    def batch(self, sql):
        results = self.run(sql)
        if isinstance(results, str):
            return error(results) + done(DONE_ERROR)
        tokens = b''
        for number, result in enumerate(results):
            more = DONE_MORE if number < len(results) - 1 else 0
            if isinstance(result, int):
                tokens += done(more | DONE_COUNT, result)
                continue
            kinds, names, rows = result
            tokens += b'\x81' + struct.pack('<H', len(kinds))
            for kind, name in zip(kinds, names):
                tokens += struct.pack('<IH', 0, 0x01) + TYPE_INFO[kind] + b_varchar(name)
            tokens += b''.join(rows) + done(more | DONE_COUNT, len(rows), 0xC1)
        return tokens or done(0)


if __name__ == '__main__':
    DATABASE = sys.argv[2]
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Session).serve_forever()
