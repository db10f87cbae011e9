#!/usr/bin/env bash
# Starts the program here, with the stand-ins of stubs/ (see README): the engraver at /dev/ttyUSB0,
# the update server, and the serial-lines library preloaded; under Xvfb when there is no display.
# Usage: ./start.sh [MODEL [CONTROL [FIRMWARE [PCB [CHIP]]]]]   e.g. ./start.sh 1B 1 6.0 0 10
set -e
cd "$(dirname "$0")"
dotnet build braladex.slnx -nologo -v q
export LD_PRELOAD=$PWD/stubs/seriallines/bin/libseriallines.so
mono stubs/engraver/bin/Debug/net48/engraver.exe /dev/ttyUSB0 "$@" &
engraver=$!
stubs/update-server.sh > /dev/null 2>&1 &
server=$!
trap 'kill $engraver $server 2> /dev/null' EXIT
cd src/bin/Debug/net48
# The program writes C:\BRALADEX\cache\avrdude.exe, a flat file here; Mono starts it only with a run
# bit, and then as C:/BRALADEX/cache/avrdude.exe.
avrdude='C:\BRALADEX\cache\avrdude.exe'
mkdir -p C:/BRALADEX/cache
ln -sfn "../../../$avrdude" C:/BRALADEX/cache/avrdude.exe
(until [ -e "$avrdude" ]; do sleep 0.2; done; chmod +x "$avrdude") &
if [ -n "$DISPLAY" ]; then
    mono grbl_uploader.exe
else
    xvfb-run -a -s "-screen 0 1400x900x24" mono grbl_uploader.exe
fi
