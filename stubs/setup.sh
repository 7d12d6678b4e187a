#!/usr/bin/env bash
# Readies this machine for the program and its tests (each step only when not done yet):
# builds the native stand-ins into stubs/lib, installs the node stand-ins' package, writes the recording
# board's registry key (LocalMachine\SOFTWARE\ShCti AppPath = run/board/), starts MariaDB on 127.0.0.1:3306
# with db/schema.sql (data in run/mysql), Xvfb on :99 with openbox, and a second drive (run/d, a small ext4 image on a
# loop device) where a Windows machine has its recording drive D:, which setKflist reads as GetDrives()[1],
# and the disk alarm's sound (a short silent WAV) in run/'s AOFAX-ChatWeb upload folder, which this project lacks.
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "$top/stubs/lib" "$top/run/board"
for n in shp_a3:SHP_A3 user32:user32 kernel32:kernel32 ioctlpty:ioctlpty; do
  src="$top/stubs/native/${n%%:*}.c" lib="$top/stubs/lib/lib${n#*:}.so"
  [ "$lib" -nt "$src" ] || gcc -shared -fPIC -O2 -o "$lib" "$src" -ldl
done
wav="$top/run/AOFAX-ChatWeb/upFiles/pbx_voc/alamp.wav"
if [ ! -f "$wav" ]; then
  mkdir -p "$(dirname "$wav")"
  { printf 'RIFF\x34\0\0\0WAVEfmt \x10\0\0\0\x01\0\x01\0\x40\x1f\0\0\x80\x3e\0\0\x02\0\x10\0data\x10\0\0\0'
    head -c 16 /dev/zero; } > "$wav"
fi
[ -d "$top/stubs/node/node_modules/node-pdu" ] || (cd "$top/stubs/node" && npm install --silent --no-audit --no-fund)

# Mono maps kernel32.dll to itself: its configuration, with GetOEMCP sent to the stand-in (MONO_CONFIG)
sed 's#<dllmap dll="i:kernel32.dll">#&\n\t\t<dllentry dll="libkernel32.so" name="GetOEMCP" target="GetOEMCP"/>#' \
  /etc/mono/config > "$top/run/mono.config"

reg=/etc/mono/registry/LocalMachine/software/shcti
mkdir -p "$reg"
printf '<values>\n<value name="AppPath" type="string">%s/</value>\n</values>\n' "$top/run/board" > "$reg/values.xml"

db() { mariadb -h127.0.0.1 -P3306 -uRENROVEL -p'<db-password>' RENROVELTalk -e 'select 1' >/dev/null 2>&1; }
if ! db; then
  data="$top/run/mysql"
  if [ ! -d "$data/mysql" ]; then
    mkdir -p "$data"
    mariadb-install-db --user=root --datadir="$data" --auth-root-authentication-method=normal >/dev/null
  fi
  (mariadbd --user=root --datadir="$data" --socket="$data/sock" --port=3306 --bind-address=127.0.0.1 \
    --lower-case-table-names=1 >"$top/run/mysql.log" 2>&1 &)
  for i in $(seq 60); do mariadb -uroot --socket="$data/sock" -e 'select 1' >/dev/null 2>&1 && break; sleep 1; done
  mariadb -uroot --socket="$data/sock" < "$top/db/schema.sql"
  db
fi

if ! mountpoint -q "$top/run/d"; then
  mkdir -p "$top/run/d"
  [ -f "$top/run/d.img" ] || { truncate -s 32M "$top/run/d.img" && mkfs.ext4 -q "$top/run/d.img"; }
  mount -o loop "$top/run/d.img" "$top/run/d" || echo "setup: the second drive could not be mounted"
fi

# an X server that answers on :99; a socket or lock left by one that has ended is removed first
x() { socat -u OPEN:/dev/null UNIX-CONNECT:/tmp/.X11-unix/X99 2>/dev/null; }
if ! x; then
  rm -f /tmp/.X99-lock /tmp/.X11-unix/X99
  (Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &)
  for i in $(seq 20); do x && break; sleep 0.5; done
fi
# a window manager: minimising and restoring a window go through it
pgrep -x openbox >/dev/null || (DISPLAY=:99 openbox >/dev/null 2>&1 &)
