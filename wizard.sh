#!/usr/bin/env bash
# ./wizard.sh test   installs what is missing, builds the wizard and its stand-ins, runs the tests in Xvfb
# ./wizard.sh start  builds, then starts the wizard on the current $DISPLAY under Mono
# Runs as root: it installs Debian packages, points the wizard's servers at this machine in /etc/hosts,
# trusts the server stand-in's certificate and starts that stand-in on ports 80 and 443.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
out=$root/build

packages() {
    local missing=() package
    for package in mono-complete xvfb xauth gcc openssl ca-certificates; do
        dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
    fi
}

build() {
    dotnet build -nologo -v q -clp:NoSummary "$root/src" -o "$out/wizard"
    dotnet build -nologo -v q -clp:NoSummary "$root/stubs/installer" -o "$out/wizard/System32"
    dotnet build -nologo -v q -clp:NoSummary "$root/stubs/System.Management" -o "$out/mono"
    dotnet build -nologo -v q -clp:NoSummary "$root/stubs/server" -o "$out/server"
    mkdir -p "$out/lib"
    gcc -shared -fPIC -O2 -o "$out/lib/libwinmm.so" "$root/stubs/winmm/winmm.c"
}

listening() {
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null
}

servers() {
    grep -q 'remote\.obmeno\.ru' /etc/hosts || echo '127.0.0.1 remote.obmeno.ru pki.obmeno.ru ipinfo.io' >> /etc/hosts
    local cert=/usr/local/share/ca-certificates/remote.obmeno.ru.crt key=/etc/ssl/private/remote.obmeno.ru.key
    if [ ! -f "$cert" ] || [ ! -f "$key" ]; then
        mkdir -p "$(dirname "$cert")" "$(dirname "$key")"
        openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=remote.obmeno.ru \
            -addext subjectAltName=DNS:remote.obmeno.ru -keyout "$key" -out "$cert" 2>/dev/null
        update-ca-certificates >/dev/null
    fi
    if ! listening 443; then
        setsid nohup dotnet "$out/server/server.dll" "$out/wizard/System32/msiexec.exe" "$cert" "$key" > "$out/server.log" 2>&1 < /dev/null &
        for _ in $(seq 100); do listening 443 && break; sleep 0.2; done
    fi
}

export MONO_PATH=$out/mono LD_LIBRARY_PATH=$out/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
case "${1:-}" in
test)
    packages
    build
    dotnet build -nologo -v q -clp:NoSummary "$root/tests/SELLALIN.Tests" -o "$out/tests"
    # xunit runs the tests in their own folder: that is where the wizard looks for System32/msiexec.exe
    dotnet build -nologo -v q -clp:NoSummary "$root/stubs/installer" -o "$out/tests/System32"
    servers
    xunit=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
    MONO_REGISTRY_PATH=$(mktemp -d) TMPDIR=$(mktemp -d) \
        xvfb-run -a -s '-screen 0 1024x768x24' mono "$xunit" "$out/tests/SELLALIN.Tests.dll" -noappdomain
    ;;
start)
    build
    servers
    cd "$out/wizard"
    exec mono SELLALIN.exe
    ;;
*)
    echo "usage: $0 test|start" >&2
    exit 2
    ;;
esac
