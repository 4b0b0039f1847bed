#!/usr/bin/env python3
"""Stand-in for the shop's admin service and Amazon MWS, on 127.0.0.1.

GET ?pExtension=getdata&object=categories&key=N: the category tree of sortiment N (kategorien.json).
POST: MWS 2009-01-01, signature version 2 checked (else 403). SubmitFeed keeps FEEDS/<id><FeedType>.xml,
GetFeedSubmissionResult reports on it; GetReportList, GetReport, UpdateReportAcknowledgements serve
ORDERS/<ReportId>.xml, acknowledged ones renamed to .xml.ack. Options have environment variables (below);
without --feeds/--orders temporary folders are used, the orders copied from amazon/orders.
"""
import argparse, base64, hashlib, hmac, json, os, re, shutil, sys, tempfile, uuid
import xml.etree.ElementTree as ET
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qsl, quote, urlsplit
from xml.sax.saxutils import escape

HIER = os.path.dirname(os.path.abspath(__file__))
NS = 'http://mws.amazonaws.com/doc/2009-01-01/'
FEEDS = {'_POST_PRODUCT_DATA_': 'Product', '_POST_PRODUCT_PRICING_DATA_': 'Price', '_POST_INVENTORY_AVAILABILITY_DATA_': 'Inventory'}
REQUIRED = ('AWSAccessKeyId', 'Action', 'SignatureMethod', 'SignatureVersion', 'Timestamp', 'Version')
ORDERS = '_GET_ORDERS_DATA_'


def x(tag, *inhalt):
    return '<%s>%s</%s>' % (tag, ''.join(map(str, inhalt)), tag.split()[0])


def jetzt():
    return datetime.now(timezone.utc).isoformat(timespec='seconds')


def pruefe(kind, el):
    """The error of one feed message, None when it is fine."""
    text = lambda path: (el.findtext(path) or '').strip()
    if el is None or not text('SKU'):
        return 'SKU missing'
    if kind == 'Product' and not (text('StandardProductID/Value') and text('StandardProductID/Type')):
        return 'StandardProductID missing'
    sp = el.find('StandardPrice')
    if kind == 'Price' and not (sp is not None and sp.get('currency') and re.fullmatch(r'\d+(\.\d*)?', text('StandardPrice'))
                                and float(text('StandardPrice')) > 0):
        return 'StandardPrice missing or not above 0'
    if kind == 'Inventory' and not text('Quantity').isdigit():
        return 'Quantity missing'


def result(mid, code, text, sku=''):
    return x('Result', x('MessageID', escape(mid)), x('ResultCode', 'Error'), x('ResultMessageCode', code),
             x('ResultDescription', escape(text)), x('AdditionalInfo', x('SKU', escape(sku))) if sku else '')


def verarbeitung(fid, kind, data):
    """The processing report of a stored feed: one Result per message with an error."""
    merchant, msgs, res = '', [], []
    try:
        root = ET.fromstring(data)
        merchant = root.findtext('Header/MerchantIdentifier') or ''
        if root.tag != 'AmazonEnvelope' or root.findtext('MessageType') != kind:
            raise ValueError('no AmazonEnvelope of MessageType ' + kind)
        msgs = root.findall('Message')
    except (ET.ParseError, ValueError) as e:
        res.append(result('0', 5001, str(e)))
    for m in msgs:
        el = m.find(kind)
        if pruefe(kind, el):
            res.append(result(m.findtext('MessageID', ''), 8560, pruefe(kind, el), '' if el is None else el.findtext('SKU') or ''))
    n = len(msgs)
    summary = x('ProcessingSummary', x('MessagesProcessed', n), x('MessagesSuccessful', max(n - len(res), 0)),
                x('MessagesWithError', len(res)), x('MessagesWithWarning', 0))
    report = x('ProcessingReport', x('DocumentTransactionID', fid), x('StatusCode', 'Complete'), summary, *res)
    return '<?xml version="1.0" encoding="UTF-8"?>\n' + x('AmazonEnvelope', x('Header', x('DocumentVersion', '1.02'), x(
        'MerchantIdentifier', escape(merchant))), x('MessageType', 'ProcessingReport'), x('Message', x('MessageID', 1), report))


def info(rid, ack):
    return x('ReportInfo', x('ReportId', escape(rid)), x('ReportType', ORDERS), x('AvailableDate', jetzt()), x('Acknowledged', ack))


def bericht(rid):
    """The file of an order report (acknowledged or not), None when there is none."""
    path = os.path.join(args.orders, os.path.basename(rid) + '.xml')
    return next((f for f in (path, path + '.ack') if rid and os.path.isfile(f)), None)


class Handler(BaseHTTPRequestHandler):
    def antwort(self, code, body, ctype='text/xml'):
        body = body.encode('utf-8') if isinstance(body, str) else body
        self.send_response(code)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def fehler(self, code, err, msg):
        self.antwort(code, x('ErrorResponse xmlns="%s"' % NS, x('Error', x('Type', 'Sender'), x('Code', err), x('Message', escape(msg))),
                             x('RequestID', uuid.uuid4())))

    def ok(self, action, *result):
        self.antwort(200, x('%sResponse xmlns="%s"' % (action, NS), x(action + 'Result', *result),
                            x('ResponseMetadata', x('RequestId', uuid.uuid4()))))

    def do_GET(self):
        q = dict(parse_qsl(urlsplit(self.path).query))
        with open(args.kategorien, encoding='utf-8') as f:
            tree = json.load(f).get(q.get('key'), {}) if (q.get('pExtension'), q.get('object')) == ('getdata', 'categories') else {}
        self.antwort(200, json.dumps(tree, ensure_ascii=False), 'application/json; charset=utf-8')

    def do_POST(self):
        url = urlsplit(self.path)
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        p = dict(parse_qsl(url.query, keep_blank_values=True))
        if self.headers.get('Content-Type', '').startswith('application/x-www-form-urlencoded'):
            p.update(parse_qsl(body.decode('utf-8'), keep_blank_values=True))
            body = b''
        if any(k not in p for k in REQUIRED) or not ('Merchant' in p or 'SellerId' in p):
            return self.fehler(400, 'MissingParameter', 'a required parameter is missing')
        canon = '&'.join('%s=%s' % (quote(k, safe='-_.~'), quote(v, safe='-_.~')) for k, v in sorted(p.items()) if k != 'Signature')
        text = 'POST\n%s\n%s\n%s' % (self.headers.get('Host', '').lower(), url.path or '/', canon)
        sig = base64.b64encode(hmac.new(args.secret.encode(), text.encode(), hashlib.sha256).digest()).decode()
        if (p['SignatureMethod'], p['SignatureVersion']) != ('HmacSHA256', '2') or not hmac.compare_digest(sig, p.get('Signature', '')):
            return self.fehler(403, 'SignatureDoesNotMatch', 'signature does not match')
        action = getattr(self, 'mws_' + p['Action'], None)
        if action is None:
            return self.fehler(400, 'InvalidParameterValue', 'unknown Action ' + p['Action'])
        action(p, body)

    def mws_SubmitFeed(self, p, body):
        ft = p.get('FeedType', '')
        if ft not in FEEDS:
            return self.fehler(400, 'InvalidParameterValue', 'unknown FeedType ' + ft)
        if self.headers.get('Content-MD5') != base64.b64encode(hashlib.md5(body).digest()).decode():
            return self.fehler(400, 'ContentMD5DoesNotMatch', 'Content-MD5 missing or wrong')
        fid = str(max([int(f.split('_')[0]) for f in os.listdir(args.feeds) if f.split('_')[0].isdigit()], default=50000) + 1)
        with open(os.path.join(args.feeds, fid + ft + '.xml'), 'wb') as f:
            f.write(body)
        self.ok('SubmitFeed', x('FeedSubmissionInfo', x('FeedSubmissionId', fid), x('FeedType', ft),
                                x('SubmittedDate', jetzt()), x('FeedProcessingStatus', '_SUBMITTED_')))

    def mws_GetFeedSubmissionResult(self, p, body):
        fid = p.get('FeedSubmissionId', '')
        files = [f for f in os.listdir(args.feeds) if fid.isdigit() and f.startswith(fid + '_') and f[len(fid):-4] in FEEDS]
        if not files:
            return self.fehler(400, 'InvalidParameterValue', 'FeedSubmissionId not found')
        with open(os.path.join(args.feeds, files[0]), 'rb') as f:
            self.antwort(200, verarbeitung(fid, FEEDS[files[0][len(fid):-4]], f.read()))

    def mws_GetReportList(self, p, body):
        types = [v for k, v in p.items() if k.startswith('ReportTypeList.Type.')]
        ok = (not types or ORDERS in types) and p.get('Acknowledged') != 'true' and os.path.isdir(args.orders)
        names = sorted(os.listdir(args.orders) if ok else [])
        self.ok('GetReportList', x('HasNext', 'false'), *[info(f[:-4], 'false') for f in names if f.endswith('.xml')])

    def mws_GetReport(self, p, body):
        path = bericht(p.get('ReportId', ''))
        if not path:
            return self.fehler(400, 'InvalidParameterValue', 'ReportId not found')
        with open(path, 'rb') as f:
            self.antwort(200, f.read())

    def mws_UpdateReportAcknowledgements(self, p, body):
        ids = [v for k, v in p.items() if k.startswith('ReportIdList.Id.') and bericht(v)]
        for path in [bericht(rid) for rid in ids if bericht(rid).endswith('.xml')]:
            os.rename(path, path + '.ack')
        self.ok('UpdateReportAcknowledgements', x('Count', len(ids)), *[info(rid, 'true') for rid in ids])


if __name__ == '__main__':
    env = os.environ.get
    ap = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    ap.add_argument('--port', type=int, default=int(env('STUB_PORT', 8765)), help='STUB_PORT, 8765')
    ap.add_argument('--secret', default=env('MWS_SECRET_KEY', 'geheim'), help='MWS_SECRET_KEY, geheim')
    ap.add_argument('--feeds', default=env('MWS_FEEDS'), help='MWS_FEEDS')
    ap.add_argument('--orders', default=env('MWS_ORDERS'), help='MWS_ORDERS')
    ap.add_argument('--kategorien', default=env('STUB_KATEGORIEN', os.path.join(HIER, 'kategorien.json')), help='STUB_KATEGORIEN')
    args = ap.parse_args()
    if not args.orders:
        args.orders = os.path.join(tempfile.mkdtemp(prefix='mws-'), 'orders')
        shutil.copytree(os.path.join(HIER, 'amazon', 'orders'), args.orders)
    args.feeds = args.feeds or tempfile.mkdtemp(prefix='mws-feeds-')
    os.makedirs(args.feeds, exist_ok=True)
    print('127.0.0.1:%d feeds %s orders %s' % (args.port, args.feeds, args.orders), file=sys.stderr, flush=True)
    HTTPServer(('127.0.0.1', args.port), Handler).serve_forever()
