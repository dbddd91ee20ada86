#!/usr/bin/env python3
# Заглушка сервера СЭД (document system) для режима Graf провайдера EdDelo: отдельная программа,
# заменяющая весь сервер СЭД. Отвечает на файловые адреса (/files/?isn=..[&nfile=..], XML),
# /api/Файлы/..., и на запросы GraphQL (/api/graphql) по данным из data.json (своим, небольшим).
# Запуск: python3 delo_server.py [порт, 0 = свободный] [data.json]; первая строка вывода - "PORT <n>".
import base64, json, re, sys, os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs, unquote
from xml.sax.saxutils import quoteattr, escape

DATA = json.load(open(sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(__file__), 'data.json'), encoding='utf-8'))

TOKEN = re.compile(r'\s+|,|(?P<s>"(?:[^"\\]|\\.)*")|(?P<n>-?\d+(?:\.\d+)?)|(?P<w>\w+)|(?P<p>[{}()\[\]:])')

def tokens(text):
    out, pos = [], 0
    while pos < len(text):
        m = TOKEN.match(text, pos)
        if not m: raise ValueError('Синтаксическая ошибка в позиции %d' % pos)
        pos = m.end()
        if m.group('s'): out.append(('v', json.loads(m.group('s'))))
        elif m.group('n'): out.append(('v', json.loads(m.group('n'))))
        elif m.group('w'): out.append(('w', m.group('w')))
        elif m.group('p'): out.append(('p', m.group('p')))
    return out

class Parser:
    def __init__(self, text): self.t, self.i = tokens(text), 0
    def peek(self): return self.t[self.i] if self.i < len(self.t) else (None, None)
    def take(self, val=None):
        tok = self.peek(); self.i += 1
        if val is not None and tok[1] != val: raise ValueError('Ожидалось %s, получено %s' % (val, tok[1]))
        return tok[1]
    def selection(self):
        self.take('{'); fields = []
        while self.peek()[1] != '}':
            name = alias = self.take()
            if self.peek()[1] == ':': self.take(); name = self.take()
            args = self.obj('(', ')') if self.peek()[1] == '(' else {}
            sub = self.selection() if self.peek()[1] == '{' else None
            fields.append((alias, name, args, sub))
        self.take('}'); return fields
    def obj(self, op, cl):
        self.take(op); res = {}
        while self.peek()[1] != cl:
            k = self.take(); self.take(':'); res[k] = self.value()
        self.take(cl); return res
    def value(self):
        kind, v = self.peek()
        if v == '{': return self.obj('{', '}')
        if v == '[':
            self.take(); res = []
            while self.peek()[1] != ']': res.append(self.value())
            self.take(); return res
        self.take()
        return {'true': True, 'false': False, 'null': None}.get(v, v) if kind == 'w' else v

def match(row, flt):
    for k, cond in flt.items():
        if k == 'and' and not all(match(row, f) for f in cond): return False
        if k == 'or' and not any(match(row, f) for f in cond): return False
        if k in ('and', 'or'): continue
        for op, arg in cond.items():
            v, want = row.get(k), arg.get('value')
            ok = {'equal': lambda: v == want, 'contains': lambda: str(want).lower() in str(v or '').lower(),
                  'lessOrEqual': lambda: v is not None and v <= want, 'greaterOrEqual': lambda: v is not None and v >= want}[op]()
            if not ok: return False
    return True

def field_value(obj, name, args):
    if name.endswith('Pg'):
        rows = [r for r in obj.get(name[:-2], []) if match(r, args.get('filter', {}))]
        return {'items': rows[:args.get('first', len(rows))]}
    if obj is DATA and name.startswith('get'):
        key = name[3].lower() + name[4:]
        if isinstance(DATA.get(key), dict): return DATA[key]
        return next((r for r in DATA.get(key + 's', []) if all(r.get(k) == v for k, v in args.items())), None)
    return obj.get(name)

def shape(v, sub):
    if sub is None or v is None: return v
    if isinstance(v, list): return [shape(x, sub) for x in v]
    return {alias: shape(field_value(v, name, args), s) for alias, name, args, s in sub}

def payload(ok, data=None, code=0, msg=None):
    return {'success': ok, 'clientMutationId': None, 'message': msg, 'messageCode': code, 'messageData': data, 'systemMessage': None}

def mutate(op, data):
    if op.startswith('update'):
        table = DATA.setdefault(op[6].lower() + op[7:] + 's', [])
        key = next(k for k in data if k.startswith('isn'))
        row = next((r for r in table if r.get(key) == data[key]), None)
        if row is None: return payload(False, code=-1, msg='Объект %s=%s не найден' % (key, data[key]))
        row.update(data); return payload(True, {key: data[key]})
    if op == 'addRefLink':
        links = DATA.setdefault('refLinks', [])
        if any(l['isnDoc'] == data['isnFrom'] and l['isnLinkedDoc'] == data['isnTo'] for l in links):
            return payload(False, code=-7, msg='Связка уже существует')
        links.append({'isnDoc': data['isnFrom'], 'isnLinkedDoc': data['isnTo'], 'linkCl': {'isnLclassif': data['isnLink']}})
        return payload(True, {})
    table, key = {'createDocRc': ('docRcs', 'isnDoc'), 'createRefSend': ('refSends', 'isnRefSend'), 'saveCitizen': ('citizens', 'isnCitizen'),
                  'saveOrganiz': ('organizCls', 'isnNode'), 'addRefFile': ('refFiles', 'isnRefFile')}.get(op, (op + 's', 'isn'))
    rows = DATA.setdefault(table, [])
    row = dict(data); row[key] = DATA['nextIsn'] = DATA.get('nextIsn', 1000) + 1
    rows.append(row); return payload(True, {key: row[key], 'due': row.get('due')})

def graphql(text):
    p = Parser(text)
    is_mut = p.peek()[1] == 'mutation'
    if p.peek()[1] in ('mutation', 'query'): p.take()
    res = {}
    for alias, name, args, sub in p.selection():
        v = mutate(name, args.get('input', {}).get('data', {})) if is_mut else field_value(DATA, name, args)
        res[alias] = shape(v, sub)
    return {'data': res}

def all_files():
    return [(rc, f) for rc in DATA['docRcs'] for f in rc.get('files', [])]

class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'   # keep-alive: Mono's HttpClient reuses its connections

    def send(self, code, body, ctype):
        body = body if isinstance(body, bytes) else body.encode('utf-8')
        self.send_response(code); self.send_header('Content-Type', ctype); self.send_header('Content-Length', str(len(body))); self.end_headers()
        self.wfile.write(body)

    def authorized(self):
        auth = self.headers.get('Authorization', '')
        user, _, pwd = base64.b64decode(auth[6:]).decode('utf-8').partition(':') if auth.startswith('Basic ') else ('', '', '')
        return DATA['users'].get(user) == pwd and user != ''

    def do_GET(self):
        url = urlsplit(self.path); path = unquote(url.path); q = {k: v[0] for k, v in parse_qs(url.query).items()}
        if path.startswith('/files'):
            rc = next((r for r in DATA['docRcs'] if str(r['isnDoc']) == q.get('isn')), None)
            if rc is None: return self.send(200, '<files iserr="1" errmsg=%s/>' % quoteattr('РК %s не найдена' % q.get('isn')), 'text/xml')
            if 'nfile' not in q:
                items = ''.join('<file rcsn="%s" filename=%s type=%s fcomm=%s>%s</file>' % (f['isn'], quoteattr(f['filename']), quoteattr(f.get('type', '')),
                                quoteattr(f.get('fcomm', '')), escape(f.get('sig', ''))) for f in rc.get('files', []))
                return self.send(200, '<files iserr="0">%s</files>' % items, 'text/xml')
            f = next((f for f in rc.get('files', []) if str(f['isn']) == q['nfile']), None)
            if f is None: return self.send(200, '<files iserr="1" errmsg=%s/>' % quoteattr('Файл %s не найден' % q['nfile']), 'text/xml')
            return self.send(200, '<files><file filename=%s><info>%s</info></file></files>' % (quoteattr(f['filename']), f['content']), 'text/xml')
        if not self.authorized(): return self.send(401, '', 'text/plain')
        if path == '/api/Файлы/ПолучитьФайл':
            f = next((f for rc, f in all_files() if str(f['isn']) == q.get('РКИдФайла')), None)
            res = {'СбербанкID': f['isn'] if f else -1, 'ИмяФайла': f['filename'] if f else None}
            return self.send(200, json.dumps({'ПолучитьФайлРезультат': res}, ensure_ascii=False), 'application/json')
        if path == '/api/Файлы/Содержимое':
            f = next((f for rc, f in all_files() if str(f['isn']) == q.get('ИД')), None)
            return self.send(200, base64.b64decode(f['content']), 'application/octet-stream') if f else self.send(404, '', 'text/plain')
        self.send(404, '', 'text/plain')

    def do_POST(self):
        if unquote(urlsplit(self.path).path) != '/api/graphql': return self.send(404, '', 'text/plain')
        if not self.authorized(): return self.send(401, '', 'text/plain')
        body = json.loads(self.rfile.read(int(self.headers.get('Content-Length', 0))).decode('utf-8'))
        try: res = graphql(body['query'])
        except (ValueError, KeyError, IndexError, StopIteration) as e: res = {'data': None, 'errors': [{'message': str(e)}]}
        self.send(200, json.dumps(res, ensure_ascii=False), 'application/json')

    def log_message(self, *args): pass

if __name__ == '__main__':
    srv = ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
    print('PORT %d' % srv.server_address[1], flush=True)
    srv.serve_forever()
