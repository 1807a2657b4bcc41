#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, and runs the tests on a virtual display, with
# the serial port preload of stubs/ (README.md: what it needs installed and running first).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/Monitor.Tests.csproj -nologo -v q
export LC_ALL=C.UTF-8
LD_PRELOAD="$PWD/stubs/bin/ptyfix.so" xvfb-run -a -s "-screen 0 1280x1024x24" \
    dotnet test tests/Monitor.Tests.csproj --no-build -nologo
