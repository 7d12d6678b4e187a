// Stand-in for the GSM modem (短信猫, a device) on COM10. Started by socat, which links a pseudo-terminal
// as com10 and joins it to this script's standard input and output:
//   socat PTY,link=com10,raw,echo=0 EXEC:"node modem.js INBOX OUTBOX"
// It answers the AT commands that GSMModem sends. AT+CMGS: the PDU is decoded with node-pdu and
// "number<TAB>text" appended to OUTBOX (the parts of a long message joined). AT+CMGL: the lines of
// INBOX ("number text"; +86… international, else national) become SMS-DELIVER PDUs (a long text in parts with a concatenation header),
// kept as unread until listed; the file is emptied as they are taken in.
const fs = require('fs');
const pdu = require('node-pdu');

const [inbox, outbox] = process.argv.slice(2);
const ICCID = process.env.MODEM_ICCID || '89860012345678901234';
const CSQ = process.env.MODEM_CSQ || '24,99';
let store = [];           // { index, pdu, read }
let nextIndex = 1;
let pending = '';         // bytes of the command now being received
let sendLength = -1;      // >= 0 while a PDU follows AT+CMGS
const parts = {};         // parts of long outgoing messages by reference

const reply = (lines) => process.stdout.write(lines.map((l) => '\r\n' + l + '\r\n').join(''));

function takeInbox() {
  if (!inbox || !fs.existsSync(inbox)) return;
  const lines = fs.readFileSync(inbox, 'utf8').split('\n').filter((l) => l.trim() !== '');
  fs.writeFileSync(inbox, '');
  for (const line of lines) {
    const at = line.indexOf(' ');
    const number = line.substring(0, at);
    const text = line.substring(at + 1);
    let address = number;
    if (!number.startsWith('+')) {
      address = new pdu.utils.SCA(true).setPhone(number, false);
      address.type.setType(pdu.utils.SCAType.TYPE_UNKNOWN);
    }
    const deliver = new pdu.Deliver(address, text, { serviceCenterTimeStamp: new pdu.utils.SCTS(new Date()) });
    for (const part of deliver.getPartStrings()) store.push({ index: nextIndex++, pdu: part, read: false });
  }
}

function received(hex) {
  const submit = pdu.parse(hex);
  const header = submit.data.parts[0].header && submit.data.parts[0].header.toJSON();
  const text = submit.data.getText();
  const number = submit.address.phone;
  if (!header) return fs.appendFileSync(outbox, number + '\t' + text + '\n');
  const key = number + '#' + header.POINTER;
  (parts[key] = parts[key] || [])[header.CURRENT - 1] = text;
  if (parts[key].filter((t) => t !== undefined).length === header.SEGMENTS) {
    fs.appendFileSync(outbox, number + '\t' + parts[key].join('') + '\n');
    delete parts[key];
  }
}

function command(cmd) {
  const c = cmd.trim().toUpperCase();
  let m;
  if (c === '' ) return;
  if (c === 'AT' || c === 'ATE0' || c === 'AT+CFUN=1,1' || /^AT\+CMGF=[01]$/.test(c)) return reply(['OK']);
  if (c === 'AT+CCID') return reply(['+CCID: "' + ICCID + '"', 'OK']);
  if (c === 'AT+CSQ') return reply(['+CSQ: ' + CSQ, 'OK']);
  if ((m = /^AT\+CMGS=(\d+)$/.exec(c))) { sendLength = +m[1]; return process.stdout.write('\r\n> '); }
  if ((m = /^AT\+CMGL=([04])$/.exec(c))) {
    takeInbox();
    const lines = [];
    for (const s of store.filter((x) => m[1] === '4' || !x.read)) {
      lines.push('+CMGL: ' + s.index + ',' + (s.read ? 1 : 0) + ',,' + (s.pdu.length / 2 - 1), s.pdu);
      s.read = true;
    }
    return process.stdout.write(lines.map((l) => l + '\r\n').join('') + '\r\nOK\r\n');
  }
  if ((m = /^AT\+CMGD=(\d+)(?:,(\d))?$/.exec(c))) {
    const flag = +(m[2] || 0);
    store = store.filter((s) => (flag === 0 ? s.index !== +m[1] : flag === 1 ? !s.read : false));
    return reply(['OK']);
  }
  reply(['ERROR']);
}

process.stdin.on('data', (chunk) => {
  pending += chunk.toString('latin1');
  for (;;) {
    if (sendLength >= 0) {
      const end = pending.search(/[\x1a\x1b]/);
      if (end < 0) return;
      const hex = pending.substring(0, end).trim();
      const cancelled = pending[end] === '\x1b';
      pending = pending.substring(end + 1);
      sendLength = -1;
      if (cancelled) continue;
      try {
        received(hex);
        reply(['+CMGS: ' + (nextIndex++ % 256), 'OK']);
      } catch (e) {
        reply(['+CMS ERROR: 304']);
      }
      continue;
    }
    const end = pending.indexOf('\r');
    if (end < 0) return;
    const cmd = pending.substring(0, end);
    pending = pending.substring(end + 1).replace(/^\n/, '');
    command(cmd);
  }
});
