#!/usr/bin/env bash
# scripts/run.sh test   builds the installer and its stand-ins, then runs the tests under Mono.
# scripts/run.sh start  builds, then runs the installer against the stand-in server on $DISPLAY.
# Either installs the Debian packages it needs first.
set -euo pipefail
cd "$(dirname "$0")/.."
mode=${1:-}
if [ "$mode" != test ] && [ "$mode" != start ]; then
    echo "usage: scripts/run.sh test|start" >&2
    exit 2
fi
shift

packages="mono-devel libmono-system-windows-forms4.0-cil libmono-i18n-cjk4.0-cil libmono-system-io-compression4.0-cil libmono-system-io-compression-filesystem4.0-cil xvfb xauth"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $packages
fi

# The stand-ins: kernel32's console calls, and the game the server zips from stubs/x1/.
mkdir -p build stubs/x1/bin "${XDG_DATA_HOME:-$HOME/.local/share}/Temp" "$HOME/Desktop"
gcc -shared -fPIC -o build/libkernel32.so stubs/kernel32.c
mcs -out:stubs/x1/bin/x1.exe stubs/game.cs
export MONO_IOMAP=all
export LD_PRELOAD=$PWD/build/libkernel32.so

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 stubs/server.py "$port" 2>build/server.log &
pids+=($!)
for _ in $(seq 50); do
    (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.2
done
export CONFIG_BASE_URL="http://127.0.0.1:$port/"

if [ "$mode" = test ]; then
    if [ -z "${DISPLAY:-}" ]; then
        display=99
        while [ -e "/tmp/.X11-unix/X$display" ]; do display=$((display + 1)); done
        Xvfb ":$display" -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 &
        pids+=($!)
        for _ in $(seq 50); do
            [ -e "/tmp/.X11-unix/X$display" ] && break
            sleep 0.2
        done
        export DISPLAY=":$display"
    fi
    dotnet test tests/Installer.Tests
else
    dotnet build src
    config=src/bin/Debug/net48/Installer.exe.config
    sed -i "s#<value>[^<]*</value>\|<value />#<value>$CONFIG_BASE_URL</value>#" "$config"
    mono src/bin/Debug/net48/Installer.exe "$@"
fi
