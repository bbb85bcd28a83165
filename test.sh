#!/usr/bin/env bash
# Installs what is missing, builds, starts the servers and stand-ins that the tests need on free
# loopback ports, writes those ports into the tests' config, runs the tests under Mono and stops
# what it started.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

missing=()
for tool in mono:mono-devel redis-server:redis-server rabbitmq-server:rabbitmq-server espeak-ng:espeak-ng; do
  command -v "${tool%%:*}" >/dev/null || missing+=("${tool#*:}")
done
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

config=tests/Infrastructure.Core.Tests/bin/Debug/net48/Infrastructure.Core.Tests.dll.config
# The build copies the config anew, with the ports still in braces.
rm -f "$config"
dotnet build tests/Infrastructure.Core.Tests -nologo -v q
dotnet build stubs/SqlServer -nologo -v q

run=$(mktemp -d)
pids=()
stop() {
  [ -f "$run/rabbit/pid" ] && kill "$(cat "$run/rabbit/pid")" 2>/dev/null || true
  for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
  wait 2>/dev/null || true
  rm -rf "$run"
}
trap stop EXIT
free_port() { python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }

redis_port=$(free_port)
redis-server --port "$redis_port" --bind 127.0.0.1 --save "" --appendonly no --dir "$run" > "$run/redis.log" 2>&1 &
pids+=($!)

rabbit_port=$(free_port)
mkdir -p "$run/rabbit" && echo "[]." > "$run/rabbit/plugins"
rabbit_env=(HOME="$run/rabbit" RABBITMQ_NODENAME="infra$rabbit_port@localhost" RABBITMQ_NODE_IP_ADDRESS=127.0.0.1
  RABBITMQ_NODE_PORT="$rabbit_port" RABBITMQ_DIST_PORT="$(free_port)" RABBITMQ_MNESIA_BASE="$run/rabbit/mnesia"
  RABBITMQ_LOG_BASE="$run/rabbit/log" RABBITMQ_PID_FILE="$run/rabbit/pid" RABBITMQ_ENABLED_PLUGINS_FILE="$run/rabbit/plugins"
  ERL_EPMD_ADDRESS=127.0.0.1)
env "${rabbit_env[@]}" /usr/lib/rabbitmq/bin/rabbitmq-server > "$run/rabbit/out.log" 2>&1 &
pids+=($!)

sql_port=$(free_port)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$sql_port" "$run/sql" > "$run/sql.log" 2>&1 &
pids+=($!)

speech_port=$(free_port)
python3 stubs/SpeechApi/speech_api.py "$speech_port" speech-test-key > "$run/speech.log" 2>&1 &
pids+=($!)

timeout 60 bash -c "until grep -q listening '$run/sql.log'; do sleep 0.2; done"
env "${rabbit_env[@]}" /usr/lib/rabbitmq/bin/rabbitmqctl -q -n "infra$rabbit_port@localhost" wait "$run/rabbit/pid" --timeout 120 >/dev/null

sed -i "s/{RedisPort}/$redis_port/; s/{RabbitPort}/$rabbit_port/; s/{SpeechPort}/$speech_port/g; s/{SqlServerPort}/$sql_port/" "$config"

# A time zone ahead of UTC, so that dates read as local midnight show the day they fall on in UTC.
TZ=Europe/Madrid dotnet test tests/Infrastructure.Core.Tests --no-build -nologo
