#!/usr/bin/env bash
# Starts the program on the sample settings (src/Settings.xml) and the stand-ins: the Selectline
# stand-in's database daten/xfakt.db, the FTP server and the shop/Amazon HTTP stand-in on
# 127.0.0.1, after installing what is missing (install.sh). Further switches are passed through,
# e.g.: ./start.sh -transfer -init
set -euo pipefail
cd "$(dirname "$0")"
bash install.sh
mkdir -p daten/ablage daten/ftp daten/feeds
dotnet build src/Shopconnector.csproj -nologo -v q >/dev/null
export MONO_IOMAP=all
export XFAKT_DATENBANK="${XFAKT_DATENBANK:-$PWD/daten/xfakt.db}"
# The program's paths use backslashes, which Mono maps only in absolute paths.
[ -f daten/settings.xml ] || sed "s#<Wert>daten/ablage</Wert>#<Wert>$PWD/daten/ablage</Wert>#" src/Settings.xml >daten/settings.xml
[ -d daten/orders ] || cp -r stubs/amazon/orders daten/orders
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -d daten/ftp >daten/ftp.log 2>&1 &
ftp=$!
python3 stubs/server.py --port 8765 --feeds daten/feeds --orders daten/orders >daten/server.log 2>&1 &
server=$!
trap 'kill $ftp $server 2>/dev/null' EXIT
sleep 1
run=(mono src/bin/Debug/net48/Shopconnector.exe -settings daten/settings.xml "$@")
if [ -z "${DISPLAY:-}" ]; then xvfb-run -a "${run[@]}"; else "${run[@]}"; fi
