#!/usr/bin/env bash
# Installs what is missing (Mono, Xvfb, the stand-ins' tools), builds every part and runs all tests.
# Ends with the line "N passed, N failed".
set -eu
cd "$(dirname "$0")"
need=""
command -v mono >/dev/null || need="$need mono-devel libmono-system-windows-forms4.0-cil libmono-system-data4.0-cil"
command -v xvfb-run >/dev/null || need="$need xvfb xauth"
command -v xdotool >/dev/null || need="$need xdotool"
command -v socat >/dev/null || need="$need socat"
command -v trayer >/dev/null || need="$need trayer"
command -v gcc >/dev/null || need="$need gcc libc6-dev"
/usr/bin/python3 -c 'import pyftpdlib' 2>/dev/null || need="$need python3-pyftpdlib"
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
gcc -shared -fPIC -O2 -o stubs/eyz291/ptyserial.so stubs/eyz291/ptyserial.c -ldl
dotnet build novaNet.slnx -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all LANG=en_US.UTF-8
set +e
xvfb-run -a env LD_PRELOAD="$PWD/stubs/eyz291/ptyserial.so" mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none -xml tests/bin/results.xml
code=$?
set -e
total=$(grep -o 'total="[0-9]*"' tests/bin/results.xml | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' tests/bin/results.xml | head -1 | tr -dc 0-9)
echo "$((total - failed)) passed, $failed failed"
exit $code
