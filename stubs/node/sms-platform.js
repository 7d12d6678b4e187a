// Stand-in for the SMS web platform (an outside server) at App.config's SMSPlatformURL, with one account.
//   node sms-platform.js PORT USERNAME PASSWORD SENTFILE REPLYFILE
// sendSms.do and batchreply.do check username and password = md5(md5(PASSWORD) + tkey) in lower-case hex.
// sendSms.do appends "mobile<TAB>content" to SENTFILE and answers "1,<message id>"; a refused request
// answers "-1,用户名或密码错误". batchreply.do answers "27" when REPLYFILE holds no reply, else its lines
// ("phone content" each) URL-encoded, records joined by [p], fields by [r]: phone, content, message id,
// sequence number, time; REPLYFILE is emptied.
const crypto = require('crypto');
const fs = require('fs');
const http = require('http');

const [port, username, password, sentFile, replyFile] = process.argv.slice(2);
const md5 = (s) => crypto.createHash('md5').update(s, 'utf8').digest('hex');
let messageId = 1000;
let sequence = 0;

http.createServer((req, res) => {
  const url = new URL(req.url, 'http://127.0.0.1');
  const q = url.searchParams;
  let answer = '-1,用户名或密码错误';
  if (q.get('username') === username && q.get('password') === md5(md5(password) + q.get('tkey'))) {
    if (url.pathname === '/sendSms.do') {
      fs.appendFileSync(sentFile, q.get('mobile') + '\t' + q.get('content') + '\n');
      answer = '1,' + ++messageId;
    } else if (url.pathname === '/batchreply.do') {
      const lines = fs.existsSync(replyFile) ? fs.readFileSync(replyFile, 'utf8').split('\n').filter((l) => l.trim()) : [];
      fs.writeFileSync(replyFile, '');
      const now = new Date(Date.now() - new Date().getTimezoneOffset() * 60000).toISOString().replace('T', ' ').substring(0, 19);
      answer = lines.length === 0 ? '27' : encodeURIComponent(lines.map((l) => {
        const at = l.indexOf(' ');
        return [l.substring(0, at), l.substring(at + 1), ++messageId, ++sequence, now].join('[r]');
      }).join('[p]'));
    }
  }
  res.writeHead(200, { 'Content-Type': 'text/plain; charset=utf-8' });
  res.end(answer);
}).listen(+port, '127.0.0.1');
