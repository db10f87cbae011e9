#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, and runs the tests under Xvfb, with the update
# server stand-in beside them and the serial-lines stand-in preloaded into the test host (see README).
set -e
cd "$(dirname "$0")"
stubs/update-server.sh > /dev/null 2>&1 &
server=$!
trap 'kill $server 2> /dev/null' EXIT
dotnet build braladex.slnx
xvfb-run -a dotnet test braladex.slnx --no-build -e LD_PRELOAD="$PWD/stubs/seriallines/bin/libseriallines.so"
