#!/usr/bin/env bash
# Starts the server replacement, the FTP server and the app on its device console (as root): bash stubs/start.sh [more.sql ...]
set -e
cd "$(dirname "$0")/.."
udp=${ERP_UDP:-18885} http=${ERP_HTTP:-18880} db=${ERP_DB:-$HOME/erpserver.db} ftp=${ERP_FTP:-$HOME/erp-ftp}
dotnet build stubs/Launcher -nologo -v q >/dev/null && dotnet build stubs/ErpServer -nologo -v q >/dev/null
bin=stubs/Launcher/bin/Debug/net10.0
mkdir -p "$bin/config" "$ftp" && printf '[server]\nchina=127.0.0.1:%s\n' "$udp" > "$bin/config/mconfig.ini"
grep -q files.example /etc/hosts || echo "127.0.0.1 files.example" >> /etc/hosts
ip addr add 8.8.8.8/32 dev lo 2>/dev/null || true
/usr/bin/python3 -m http.server -b 8.8.8.8 53 >/dev/null 2>&1 & probe=$!
/usr/bin/python3 stubs/ftpd.py 21 "$ftp" '<ftp-user>' '<ftp-password>' FTP_USER FTP_PASSWORD '<FTP_USER>' '<FTP_PASSWORD>' >/dev/null 2>&1 & ftpd=$!
dotnet stubs/ErpServer/bin/Debug/net10.0/ErpServer.dll "$db" "$udp" "$http" "$@" >/dev/null & server=$!
trap 'kill $probe $ftpd $server' EXIT
sleep 3
http_proxy=http://127.0.0.1:$http dotnet "$bin/Launcher.dll"
