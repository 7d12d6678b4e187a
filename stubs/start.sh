#!/usr/bin/env bash
# The start command: readies the machine (stubs/setup.sh), builds the program, starts the GSM modem on com10,
# the PDU decoder and the SMS platform stand-ins, and runs TorlaTo.exe under Mono in run/ (its working
# folder: aofaxconfig.ini, log/, com10). The stand-ins stop with the program.
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
bash "$top/stubs/setup.sh"
. "$top/stubs/env.sh"
dotnet build "$top/src/TorlaTo.csproj" -nologo -v q
cd "$top/run"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
socat PTY,link=com10,raw,echo=0 EXEC:"node $top/stubs/node/modem.js inbox.txt outbox.txt" &
node "$top/stubs/node/pdu-decoder.js" 8091 &
node "$top/stubs/node/sms-platform.js" 8090 "${SMS_USER:-aofax}" "${SMS_PASSWORD:-aofax123}" platform-sent.txt platform-replies.txt &
mono "$top/src/bin/Debug/net48/TorlaTo.exe"
