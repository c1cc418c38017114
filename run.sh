#!/bin/bash
# Starts what the main program needs and then the main program itself:
# the SQL Server stand-in (stubs/mssql) on 127.0.0.1:1433, an FTP server (Debian's pyftpdlib) on
# 127.0.0.1:2121, the standby server (threadt) on 127.0.0.1:8001, and sytemex.
# Data stays in $SYTEMEX_DATA (default ~/.sytemex); the first start creates the program's database.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
export PATH="$PWD/stubs:$PATH"
DATA="${SYTEMEX_DATA:-$HOME/.sytemex}"
mkdir -p "$DATA/ftp"
dotnet build all.slnx -v q -nologo >/dev/null
STUB=stubs/mssql/bin/Debug/mssql.exe
[ -f "$DATA/sytemex.sqlite" ] || mono $STUB --data "$DATA" --db sytemex --script sytemex/sytemex.sql
pids=()
trap 'kill "${pids[@]}" 2>/dev/null' EXIT
mono $STUB --port 1433 --data "$DATA" & pids+=($!)
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -d "$DATA/ftp" -u ftpuser -P ftppsw >"$DATA/ftp.log" 2>&1 & pids+=($!)
(cd threadt/bin/Debug && exec mono threadt.exe) & pids+=($!)
sleep 2
cd sytemex/bin/Debug && mono sytemex.exe
