#!/usr/bin/env bash
# Starts the program on this machine: builds, starts the replacement server (stubs/Server) on a free
# local port, runs the launcher (stubs/Launcher, the stand-in phone) pointed at it, and stops the
# server when the launcher ends.  ./start.sh [--data folder]
set -e
cd "$(dirname "$0")"
dotnet build stubs/Server -nologo -v q -clp:ErrorsOnly
dotnet build stubs/Launcher -nologo -v q -clp:ErrorsOnly
log=$(mktemp)
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --port 0 > "$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -f "$log"' EXIT
until url=$(grep -o 'http://127\.0\.0\.1:[0-9]*/' "$log") && [ -n "$url" ]; do
    kill -0 $server 2>/dev/null || { cat "$log" >&2; exit 1; }
    sleep 0.2
done
dotnet stubs/Launcher/bin/Debug/net10.0/Launcher.dll --server "$url" "$@"
