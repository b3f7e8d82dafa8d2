// Stand-in for the licence server, which can't be had here: it listens on 127.0.0.1 at the port
// it is given and refuses every request, so no key is ever granted a licence.
const http = require('http');

const port = Number(process.argv[2]);
http.createServer((request, response) => {
    request.resume();
    response.writeHead(403, { 'Content-Type': 'text/plain' });
    response.end('No licence is granted.\n');
}).listen(port, '127.0.0.1');
