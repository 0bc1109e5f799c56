#!/usr/bin/env bash
# Starts the server stand-in on 127.0.0.1:5080 (and its Azure AD authority on https://127.0.0.1:5443,
# with a loopback certificate this machine trusts) and then the program (its appsettings.json points there).
# The server keeps its data in ~/.config/FenleLio/server-state.json across runs; delete it to start from the seed.
# Arguments are handed to the program, e.g. a .tgrdp shortcut file to open.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/Server/loopback-cert.sh
dotnet build FenleLio.sln -v q -nologo
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --port 5080 --https-port 5443 --state "$HOME/.config/FenleLio/server-state.json" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 2
dotnet 005_PresentationMac/bin/Debug/net10.0/Presentation.Mac.dll "$@"
