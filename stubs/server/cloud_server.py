#!/usr/bin/python3
# Stand-in for the cloud servers the meeting assistant talks to, which cannot be had here: the speech
# server (HttpRequestAgent: access tokens, speech configuration, fields, and the speech websocket of
# VsiClient), the offline transcription server (VoiceTranscription: wav2txt, getTaskStatus), the UDS
# sign-in (UDSAuth) and storage (UDSStoreController) servers, the update feed (UpgradeChecker), and the
# balance behind the speech service with its recharge page (a plain page of the stand-in that sells
# nothing). Speech is recognised by Debian's pocketsphinx with its US English
# model (python3-pocketsphinx, pocketsphinx-en-us); a translation, which no package here can do, repeats
# the recognised text. The balance is zero until a test's own call (POST /standin/balance) gives one.
# The CMS server (CMSDevice) lists the meeting-device types of the --devices file with the size and
# SHA-256 of their firmware and SDK files, serves those files, and keeps the account's cloud-store switch.
# Listens on 127.0.0.1 only: --port for plain HTTP (CuiBaseURL, UpdateServerURL), and --tls-port with
# --cert/--key for the fixed https names the code names, which a run maps to 127.0.0.1.
# Prints "ready" on stdout once listening.
import argparse, array, base64, hashlib, http.server, json, math, os, re, secrets, ssl, struct, threading
import urllib.parse, uuid

MODEL = '/usr/share/pocketsphinx/model/en-us/'
WS_GUID = '258EAFA5-E914-47DA-95CA-C5AB0DC85B11'
FRAME_MS = 100
lock = threading.Lock()
state = {'balance': 0.0, 'cui_tokens': set(), 'tasks': {}, 'sessions': {}, 'codes': {}, 'uds_tokens': set(),
         'refresh': set(), 'root': None, 'files': {}, 'links': {}, 'cloud_store': False}
decoders = []
# The prefix of the sign-in broker's query keys ("<prefix>.ctx", "<prefix>.wust"), read at start from
# the string literals of the client library that UDSAuth is in (--client-assembly).
IDP = None


def take_decoder():
    with lock:
        if decoders:
            return decoders.pop()
    from pocketsphinx import Decoder
    config = Decoder.default_config()
    config.set_string('-hmm', MODEL + 'en-us')
    config.set_string('-lm', MODEL + 'en-us.lm.bin')
    config.set_string('-dict', MODEL + 'cmudict-en-us.dict')
    config.set_string('-logfn', os.devnull)
    # The mean of each sentence alone, so that no sentence leans on the one before.
    config.set_string('-cmn', 'batch')
    return Decoder(config)


class Recognizer:
    """Cuts 16 kHz 16-bit mono PCM into sentences at pauses of 500 ms and recognises each one whole.
    on_result(start_ms, end_ms, text) gets the text of each sentence."""

    def __init__(self, on_result):
        self.decoder = take_decoder()
        self.on_result = on_result
        self.buffer = b''
        self.ms = 0
        self.start = None
        self.quiet = 0
        self.before = []

    def feed(self, pcm):
        self.buffer += pcm
        while len(self.buffer) >= FRAME_MS * 32:
            chunk, self.buffer = self.buffer[:FRAME_MS * 32], self.buffer[FRAME_MS * 32:]
            samples = array.array('h', chunk)
            loud = math.sqrt(sum(s * s for s in samples) / len(samples)) > 200
            self.ms += FRAME_MS
            if loud and self.start is None:
                self.start, self.sentence = self.ms - FRAME_MS * (len(self.before) + 1), b''.join(self.before)
            if self.start is None:
                self.before = self.before[-2:] + [chunk]
                continue
            self.sentence += chunk
            self.quiet = 0 if loud else self.quiet + 1
            if self.quiet >= 5:
                self.end_sentence()

    def end_sentence(self):
        self.decoder.start_utt()
        self.decoder.process_raw(self.sentence, False, True)
        self.decoder.end_utt()
        hyp = self.decoder.hyp()
        if hyp and hyp.hypstr:
            self.on_result(self.start, self.ms - self.quiet * FRAME_MS, hyp.hypstr)
        self.start, self.quiet, self.before = None, 0, []

    def close(self):
        if self.start is not None:
            self.end_sentence()
        with lock:
            decoders.append(self.decoder)


def wav_pcm(data):
    """The samples of the first channel of a 16 kHz 16-bit PCM WAV, or None."""
    if data[:4] != b'RIFF' or data[8:12] != b'WAVE':
        return None
    pos, fmt = 12, None
    while pos + 8 <= len(data):
        name, size = data[pos:pos + 4], struct.unpack('<I', data[pos + 4:pos + 8])[0]
        if name == b'fmt ':
            fmt = struct.unpack('<HHIIHH', data[pos + 8:pos + 24])
        elif name == b'data' and fmt and fmt[0] == 1 and fmt[2] == 16000 and fmt[5] == 16:
            samples = array.array('h', data[pos + 8:pos + 8 + size - size % (2 * fmt[1])])
            return samples[::fmt[1]].tobytes()
        pos += 8 + size + size % 2
    return None


def multipart(headers, body):
    """The bytes of the first part of a multipart/form-data body."""
    boundary = [p.split('=', 1)[1].strip('"') for p in headers.get('Content-Type', '').split(';')
                if p.strip().startswith('boundary=')][0].encode()
    part = body.split(b'--' + boundary)[1]
    return part[part.index(b'\r\n\r\n') + 4:-2]


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, *args):
        pass

    def answer(self, code, body=b'', headers=None):
        if isinstance(body, (dict, list)):
            body = json.dumps(body).encode()
        self.send_response(code)
        for key, value in (headers or {}).items():
            self.send_header(key, value)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def body(self):
        return self.rfile.read(int(self.headers.get('Content-Length') or 0))

    def route(self, method):
        url = urllib.parse.urlsplit(self.path)
        query = dict(urllib.parse.parse_qsl(url.query))
        path = url.path
        for prefix, handler in ROUTES:
            if path.startswith(prefix) and handler.__name__.startswith(method.lower()):
                return handler(self, path[len(prefix):], query)
        self.answer(404)

    def do_GET(self):
        self.route('GET')

    def do_POST(self):
        self.route('POST')

    def do_DELETE(self):
        self.route('DELETE')

    # --- speech server (HttpRequestAgent, VsiClient) ---
    def post_cui_auth(self, rest, query):
        request = json.loads(self.body() or b'{}')
        if rest == 'lid' and not (request.get('realm') and request.get('lidToken')):
            return self.answer(401, {'error': 'invalid lid token'})
        token = secrets.token_hex(16)
        with lock:
            state['cui_tokens'].add(token)
        self.answer(200, {'accessToken': token, 'hexToken': token, 'expireIn': 7200})

    def cui_authed(self):
        return self.headers.get('tokenCUI') in state['cui_tokens']

    def get_cui_vtt(self, rest, query):
        if not self.cui_authed():
            return self.answer(401)
        if rest == 'config':
            languages = [{'id': 'english', 'name': 'English', 'nativeName': 'English'},
                         {'id': 'chinese', 'name': 'Chinese', 'nativeName': '中文'}]
            service = {'id': 'standin', 'type': 'LCUI', 'description': 'pocketsphinx en-US'}
            return self.answer(200, {'language': languages, 'defaultservice': service, 'service': [
                dict(service, support=[{'source': 'english', 'target': t} for t in ('english', 'chinese')])]})
        self.answer(200, {'data': [{'scene': 'general', 'name': 'General'}]})

    def get_cui_vsi(self, rest, query):
        token = self.headers.get('Sec-WebSocket-Protocol', '')
        if self.headers.get('Upgrade', '').lower() != 'websocket' or token not in state['cui_tokens']:
            return self.answer(401)
        accept = base64.b64encode(hashlib.sha1((self.headers['Sec-WebSocket-Key'] + WS_GUID).encode()).digest())
        self.send_response(101)
        for key, value in (('Upgrade', 'websocket'), ('Connection', 'Upgrade'),
                           ('Sec-WebSocket-Accept', accept.decode()), ('Sec-WebSocket-Protocol', token)):
            self.send_header(key, value)
        self.end_headers()
        self.close_connection = True
        try:
            self.speech_session()
        except (ConnectionError, OSError, ValueError):
            pass

    def ws_send(self, opcode, data):
        if isinstance(data, dict):
            data = json.dumps({'directive': data}).encode()
        size = len(data)
        header = bytes([0x80 | opcode]) + (bytes([size]) if size < 126 else
                                           bytes([126]) + struct.pack('>H', size) if size < 65536 else
                                           bytes([127]) + struct.pack('>Q', size))
        self.wfile.write(header + data)
        self.wfile.flush()

    def ws_recv(self):
        first, second = self.rfile.read(2)
        size = second & 0x7F
        if size == 126:
            size = struct.unpack('>H', self.rfile.read(2))[0]
        elif size == 127:
            size = struct.unpack('>Q', self.rfile.read(8))[0]
        mask = self.rfile.read(4) if second & 0x80 else b'\0\0\0\0'
        data = bytes(b ^ mask[i % 4] for i, b in enumerate(self.rfile.read(size)))
        return first & 0x0F, data

    def directive(self, name, payload):
        self.ws_send(1, {'header': {'name': name, 'messageId': str(uuid.uuid4())}, 'payload': payload})

    def speech_session(self):
        self.directive('Granted', {'content': {'result': 'GRANTED'}})
        opcode, data = self.ws_recv()
        channels = json.loads(data)['event']['payload']['channels']
        if any(c['language']['source'] != 'english' for c in channels):
            return self.directive('ProcTranslStopped', {'cause': 'UNSUPPORTED_LANGUAGE'})
        if state['balance'] <= 0:
            return self.directive('ProcTranslStopped', {'cause': 'NO_BALANCE'})
        self.directive('ProcTranslDirectModeStarted', {})
        recognizers = {}
        for channel in channels:
            recognizers[channel['channelId']] = Recognizer(self.result_sender(channel))
        try:
            while True:
                opcode, data = self.ws_recv()
                if opcode == 8:
                    self.ws_send(8, data[:2])
                    return
                if opcode == 9:
                    self.ws_send(10, data)
                elif opcode == 2 and len(data) == 0:
                    for recognizer in recognizers.values():
                        recognizer.close()
                    recognizers = {}
                elif opcode == 2 and data[2] in recognizers:
                    recognizers[data[2]].feed(data[4:])
                    with lock:
                        state['balance'] -= (len(data) - 4) / 32000.0 if data[2] == 1 else 0
                    if state['balance'] <= 0:
                        return self.directive('ProcTranslStopped', {'cause': 'NO_BALANCE'})
        finally:
            for recognizer in recognizers.values():
                recognizer.close()

    def result_sender(self, channel):
        sentences = []

        def send(start, end, text):
            sentences.append(text)
            self.directive('ProcTransResult', {
                'channelId': channel['channelId'], 'sentenceId': str(len(sentences)), 'seq': '1', 'finished': True,
                'source': {'language': channel['language']['source'], 'text': text},
                'target': {'language': channel['language']['target'], 'text': text}})
        return send

    # --- offline transcription (VoiceTranscription) ---
    def post_transcribe(self, rest, query):
        if rest != 'wav2txt' or not self.cui_authed():
            return self.answer(200, {'status': 'N', 'res': None})
        pcm = wav_pcm(multipart(self.headers, self.body()))
        if pcm is None or state['balance'] <= 0:
            return self.answer(200, {'status': 'N', 'res': None})
        sentences = []
        if query.get('language') == 'en':
            recognizer = Recognizer(lambda start, end, text: sentences.append(
                {'bg': str(start), 'ed': str(end), 'onebest': text}))
            recognizer.feed(pcm)
            recognizer.close()
        task = str(uuid.uuid4())
        with lock:
            state['balance'] -= len(pcm) / 32000.0
            state['tasks'][task] = {'totalSecond': len(pcm) // 32000, 'leftSecond': 0,
                                    'status': 9 if query.get('language') == 'en' else 10,
                                    'asrTxt': json.dumps(sentences)}
        self.answer(200, {'status': 'Y', 'res': {'taskId': task}})

    def get_transcribe(self, rest, query):
        task = state['tasks'].get(query.get('taskId'))
        if rest != 'getTaskStatus' or not self.cui_authed() or task is None:
            return self.answer(200, {'status': 'N', 'res': None})
        self.answer(200, {'status': 'Y', 'res': task})

    # --- UDS sign-in (UDSAuth), OIDC code flow with the broker's context ---
    def get_uds_auth(self, rest, query):
        host = 'https://' + self.headers['Host']
        if rest.endswith('/protocol/openid-connect/auth') and query.get('response_type') == 'code':
            session, context = secrets.token_hex(8), secrets.token_hex(8)
            with lock:
                state['sessions'][session] = (context, query.get('redirect_uri'))
            location = host + self.path.split('/protocol/')[0] + '/broker/login?' + IDP + '.ctx=' + context
            return self.answer(302, headers={'Location': location, 'Set-Cookie': 'AUTH_SESSION_ID=' + session})
        if rest.endswith('/endpoint'):
            cookie = self.headers.get('Cookie', '').split('AUTH_SESSION_ID=')[-1].split(';')[0]
            context, redirect = state['sessions'].get(cookie, (None, None))
            if context is None or query.get(IDP + '.ctx') != context or not query.get(IDP + '.wust'):
                return self.answer(400, {'error': 'invalid_request'})
            code = secrets.token_hex(16)
            with lock:
                state['codes'][code] = redirect
            return self.answer(302, headers={'Location': redirect + '?code=' + code})
        self.answer(404)

    def post_uds_auth(self, rest, query):
        form = dict(urllib.parse.parse_qsl(self.body().decode()))
        with lock:
            granted = (form.get('grant_type') == 'authorization_code'
                       and state['codes'].pop(form.get('code'), None) == form.get('redirect_uri')
                       or form.get('grant_type') == 'refresh_token' and form.get('refresh_token') in state['refresh'])
            if not granted or not rest.endswith('/protocol/openid-connect/token'):
                return self.answer(400, {'error': 'invalid_grant'})
            access, refresh = secrets.token_hex(16), secrets.token_hex(16)
            state['uds_tokens'].add(access)
            state['refresh'].add(refresh)
        self.answer(200, {'access_token': access, 'refresh_token': refresh, 'expires_in': 7200,
                          'refresh_expires_in': 30 * 24 * 3600, 'token_type': 'Bearer'})

    # --- UDS storage (UDSStoreController): one root folder, files with their SHA-256 hashes ---
    def uds_authed(self):
        if self.headers.get('Authorization', '')[7:] in state['uds_tokens']:
            return True
        self.answer(401)

    def get_uds_store(self, rest, query):
        parts = rest.strip('/').split('/')
        if parts[0] == 'blobs':
            blob = state['links'].get((parts[1], query.get('sig')))
            return self.answer(200, blob) if blob is not None else self.answer(403)
        if not self.uds_authed():
            return
        if parts[0] == 'partitions':
            return self.answer(200, {'resourceId': state['root']}) if state['root'] else self.answer(404)
        if parts[0] == 'folders' and parts[1] == state['root']:
            page, size = int(query.get('page', 0)), int(query.get('size', 100))
            files = sorted(state['files'].values(), key=lambda f: f['name'])
            entries = [{'resourceId': f['id'], 'name': f['name'], 'hash': f['hash'], 'nodeType': 'FILE'}
                       for f in files[page * size:(page + 1) * size]]
            return self.answer(200, {'entries': entries, 'page_number': page, 'total_count': len(files)})
        if parts[0] == 'files' and parts[-1] == 'download-link' and parts[1] in state['files']:
            sig = secrets.token_hex(8)
            with lock:
                state['links'][(parts[1], sig)] = state['files'][parts[1]]['data']
            host = 'https://' + self.headers['Host'] + self.path.split('/v1/')[0]
            return self.answer(200, {'uri': f'{host}/blobs/{parts[1]}?sig={sig}'})
        self.answer(404)

    def post_uds_store(self, rest, query):
        if not self.uds_authed():
            return
        body = self.body()
        if rest == '/folders':
            with lock:
                state['root'] = state['root'] or str(uuid.uuid4())
            return self.answer(201, {'resourceId': state['root']})
        meta = json.loads(self.headers.get('x-file-metadata', '{}'))
        data = multipart(self.headers, body)
        if meta.get('hash') != hashlib.sha256(data).hexdigest() or meta.get('parent', {}).get('id') != state['root']:
            return self.answer(400, {'error': 'hash or parent does not match'})
        file_id = meta['resource_id']
        if (rest == '/files/update') != (file_id in state['files']):
            return self.answer(404 if rest == '/files/update' else 409)
        with lock:
            state['files'][file_id] = {'id': file_id, 'name': urllib.parse.unquote_plus(meta['file_name']),
                                       'hash': meta['hash'], 'data': data}
        self.answer(200, {'file_id': file_id})

    def delete_uds_store(self, rest, query):
        if self.uds_authed():
            with lock:
                found = state['files'].pop(rest.split('/')[-1], None)
            self.answer(204 if found else 404)

    # --- update feed (UpgradeChecker), served from the --feed file ---
    def get_feed(self, rest, query):
        if rest.endswith('MeetingAssistant/MeetingAssistant.xml') and self.server.feed and os.path.exists(self.server.feed):
            with open(self.server.feed, 'rb') as feed:
                return self.answer(200, feed.read(), {'Content-Type': 'text/xml'})
        self.answer(404)

    # --- CMS server (CMSDevice): --devices is a JSON list of device types, each with the text fields of
    # its entry and the paths of its "firmware" and "sdk" files ---
    def devices(self):
        if not (self.server.devices and os.path.exists(self.server.devices)):
            return []
        with open(self.server.devices) as f:
            return json.load(f)

    def get_cms(self, rest, query):
        if rest.startswith('files/'):
            _, index, kind, _ = rest.split('/', 3)
            with open(self.devices()[int(index)][kind], 'rb') as f:
                return self.answer(200, f.read(), {'Content-Type': 'application/octet-stream'})
        if not self.cui_authed():
            return self.answer(401)
        listed = []
        for index, entry in enumerate(self.devices()):
            device = {k: v for k, v in entry.items() if k not in ('firmware', 'sdk')}
            for kind, url, digest, size in (('firmware', 'downLoadUrl', 'fileMD5', 'fileSize'),
                                            ('sdk', 'dllDownLoadUrl', 'dllfileMD5', 'dllfileSize')):
                if entry.get(kind):
                    with open(entry[kind], 'rb') as f:
                        data = f.read()
                    device.update({url: 'http://%s/cms/files/%d/%s/%s' % (self.headers['Host'], index, kind,
                                                                         os.path.basename(entry[kind])),
                                   digest: hashlib.sha256(data).hexdigest(), size: len(data)})
            listed.append(device)
        with lock:
            cloud_store = state['cloud_store']
        self.answer(200, {'devicelist': listed, 'cloudStore': cloud_store})

    def post_cms(self, rest, query):
        if not self.cui_authed():
            return self.answer(401)
        if rest != 'cloudstore':
            return self.answer(404)
        with lock:
            state['cloud_store'] = bool(json.loads(self.body())['cloudStore'])
        self.answer(200, {'cloudStore': state['cloud_store']})

    # --- the balance: only a test's own call gives one ---
    def get_balance(self, rest, query):
        if not self.cui_authed():
            return self.answer(401)
        with lock:
            seconds = int(state['balance'])
        self.answer(200, {'data': [{'type': 'DEVICE_BAL', 'balValue': seconds, 'freeBalValue': 0, 'unit': 'second'}]})

    def post_balance(self, rest, query):
        with lock:
            state['balance'] = float(json.loads(self.body())['seconds'])
        self.answer(200, {'seconds': state['balance']})

    # --- the recharge page: a plain page of the stand-in that sells nothing ---
    def get_payment_address(self, rest, query):
        if not self.cui_authed():
            return self.answer(401)
        self.answer(200, {'url': 'http://' + self.headers['Host'] + '/standin/payment'})

    def get_payment_page(self, rest, query):
        self.answer(200, b'<html><body>Cloud stand-in: nothing is sold here; the balance is unchanged.</body></html>',
                    {'Content-Type': 'text/html'})


ROUTES = [('/fusionservice/auth/v1.0/', Handler.post_cui_auth), ('/fusionservice/vtt/v1.0/', Handler.get_cui_vtt),
          ('/fusionservice/vsi/v1.0/', Handler.get_cui_vsi), ('/audioservice/voice/', Handler.post_transcribe),
          ('/audioservice/voice/', Handler.get_transcribe), ('/auth/realms/', Handler.get_uds_auth),
          ('/auth/realms/', Handler.post_uds_auth), ('/consumer-storage-service/v1', Handler.get_uds_store),
          ('/consumer-storage-service/v1', Handler.post_uds_store),
          ('/consumer-storage-service/v1', Handler.delete_uds_store),
          ('/consumer-storage-service', Handler.get_uds_store), ('/dtsw/', Handler.get_feed),
          ('/standin/balance', Handler.post_balance), ('/fusionservice/payment/v1.0/balance', Handler.get_balance),
          ('/fusionservice/payment/v1.0/webpage', Handler.get_payment_address),
          ('/standin/payment', Handler.get_payment_page),
          ('/cms/', Handler.get_cms), ('/cms/', Handler.post_cms)]


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument('--port', type=int, default=int(os.environ.get('CLOUD_STANDIN_PORT', '8790')))
    parser.add_argument('--tls-port', type=int)
    parser.add_argument('--cert')
    parser.add_argument('--key')
    parser.add_argument('--feed')
    parser.add_argument('--devices')
    parser.add_argument('--client-assembly')
    args = parser.parse_args()
    if args.client_assembly:
        global IDP
        with open(args.client_assembly, 'rb') as f:
            found = re.search(rb'((?:[a-z]\x00){2,})\.\x00c\x00t\x00x\x00', f.read())
        IDP = found.group(1).decode('utf-16-le') if found else None
    servers = [http.server.ThreadingHTTPServer(('127.0.0.1', args.port), Handler)]
    if args.tls_port:
        server = http.server.ThreadingHTTPServer(('127.0.0.1', args.tls_port), Handler)
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(args.cert, args.key)
        server.socket = context.wrap_socket(server.socket, server_side=True)
        servers.append(server)
    for server in servers:
        server.daemon_threads = True
        server.feed = args.feed
        server.devices = args.devices
        threading.Thread(target=server.serve_forever, daemon=True).start()
    print('ready', flush=True)
    threading.Event().wait()


if __name__ == '__main__':
    main()
