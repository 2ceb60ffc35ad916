#!/usr/bin/env bash
# Starts the stand-in services, then the program through the host (stubs/UnityPlayer) on typed input.
set -u
cd "$(dirname "$0")"
dotnet build UIOverhaul.slnx -v q -nologo >/dev/null || { echo "build failed" >&2; exit 1; }
dotnet run --no-build --project stubs/Services -- 5057 stubs/Services/data >/tmp/uioverhaul-services.log 2>&1 &
services=$!
trap 'kill $services 2>/dev/null' EXIT
dotnet run --no-build --project stubs/UnityPlayer -- --resources stubs/Resources "$@"
