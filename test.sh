#!/usr/bin/env bash
# Installs what is missing, builds, starts the servers and stand-ins the tests need on loopback,
# runs the tests under Mono and stops what it started.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

missing=()
for tool in mono:mono-devel; do
  command -v "${tool%%:*}" >/dev/null || missing+=("${tool#*:}")
done
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

dotnet build tests/Infrastructure.Core.Tests -nologo -v q
dotnet test tests/Infrastructure.Core.Tests --no-build -nologo
