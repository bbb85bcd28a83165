#!/usr/bin/env bash
# Builds the example and the SQL Server stand-in, starts the stand-in on a free loopback port,
# runs the example against it and against a folder, and stops the stand-in.
set -euo pipefail
cd "$(dirname "$0")"
command -v mono >/dev/null || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel >/dev/null; }

dotnet build examples/HealthReport -nologo -v q
dotnet build stubs/SqlServer -nologo -v q

run=$(mktemp -d)
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$port" "$run/sql" > "$run/sql.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; wait $server 2>/dev/null || true; rm -rf "$run"' EXIT
timeout 60 bash -c "until grep -q listening '$run/sql.log'; do sleep 0.2; done"

status=0
mono examples/HealthReport/bin/Debug/net48/HealthReport.exe \
  "Data Source=127.0.0.1,$port;Initial Catalog=Example;User Id=sa;Password=example" "${1:-$PWD}" || status=$?
exit $status
