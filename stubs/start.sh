#!/usr/bin/env bash
# Starts the program here with the stand-ins of stubs/: the serial line (a socat pseudo-terminal
# pair: the program's end is App.config's SerialPort), the inverter stand-in answering slaves 1
# and 2 from a register file (default: stubs/Inverter/registers.txt), and Monitor.exe under Mono
# with the serial port preload, on $DISPLAY. Closing the window stops them all.
set -euo pipefail
cd "$(dirname "$0")/.."
registers=$(realpath "${1:-stubs/Inverter/registers.txt}")
dotnet build src/Monitor.csproj -nologo -v q
dotnet build stubs/Inverter/Inverter.csproj -nologo -v q
port=$(sed -n 's/.*key="SerialPort" value="\([^"]*\)".*/\1/p' src/App.config)
trap 'kill $(jobs -p) 2> /dev/null' EXIT
rm -f "$port" "$port-inverter"
socat pty,link="$port-inverter",raw,echo=0 pty,link="$port",raw,echo=0 &
while [ ! -e "$port" ] || [ ! -e "$port-inverter" ]; do sleep 0.2; done
# Holds the program's end open, so that the line outlasts the program closing its port at each poll
sleep infinity < "$port" &
export LC_ALL=C.UTF-8 LD_PRELOAD="$PWD/stubs/bin/ptyfix.so"
mono stubs/Inverter/bin/Debug/net48/Inverter.exe "$port-inverter" 1="$registers" 2="$registers" &
cd src/bin/Debug/net48
mono Monitor.exe
