#!/usr/bin/env bash
# Starts the game server stand-in on this machine and the game (the start) against it: http_proxy points the
# address that the game names at the stand-in. Commands for the device stand-in are read from standard input.
set -e
cd "$(dirname "$0")"
dotnet build stubs/Server/Server.csproj -v q -nologo >/dev/null
dotnet build example/Example.csproj -v q -nologo >/dev/null
HTTP_PORT=${GAME_HTTP_PORT:-8080} TCP_PORT=${GAME_TCP_PORT:-7777}
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$HTTP_PORT" "$TCP_PORT" "$@" >&2 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1
export GAME_DATA_DIR=${GAME_DATA_DIR:-$PWD/GameData}
http_proxy=http://127.0.0.1:$HTTP_PORT https_proxy=http://127.0.0.1:$HTTP_PORT dotnet example/bin/Debug/net10.0/Example.dll
