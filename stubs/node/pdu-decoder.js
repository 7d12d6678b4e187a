// Stand-in for the PDU decoder service at App.config's nodejsURL (an outside server): it parses the posted
// PDU ({"data": "<hex>"}) with node-pdu and answers {"data": <node-pdu's fields>}, every part's header
// holding POINTER, SEGMENTS and CURRENT (SEGMENTS 1, CURRENT 1 for a one-part message), or {"data": "-1"}
// for a PDU that does not parse.   node pdu-decoder.js [port]
const http = require('http');
const pdu = require('node-pdu');

const port = +(process.argv[2] || 8091);
http.createServer((req, res) => {
  let body = '';
  req.on('data', (d) => (body += d));
  req.on('end', () => {
    let data = '-1';
    try {
      data = JSON.parse(JSON.stringify(pdu.parse(JSON.parse(body).data)));
      for (const part of data._data._parts) part.header = part.header || { POINTER: 0, SEGMENTS: 1, CURRENT: 1 };
    } catch (e) {
      data = '-1';
    }
    res.writeHead(200, { 'Content-Type': 'application/json' });
    res.end(JSON.stringify({ data }));
  });
}).listen(port, '127.0.0.1');
