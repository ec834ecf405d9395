#!/usr/bin/env bash
# Starts the stand-in translation server and the example host, with the mod's [Engine] Endpoint
# setting (UserData/SleddingChatTranslator.cfg) pointing at that server. Commands come from stdin.
set -e
cd "$(dirname "$0")/.."
port=${PORT:-5080}
dotnet build example -nologo -v q >&2
dotnet build stubs/TranslationServer -nologo -v q >&2
dotnet stubs/TranslationServer/bin/Debug/net10.0/TranslationServer.dll "$port" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 100); do (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
cfg=UserData/SleddingChatTranslator.cfg
mkdir -p UserData
if [ -f "$cfg" ] && grep -q '^Endpoint *=' "$cfg"; then
  sed -i "s|^Endpoint *=.*|Endpoint = http://127.0.0.1:$port|" "$cfg"
else
  printf '\n[Engine]\nEndpoint = http://127.0.0.1:%s\n' "$port" >> "$cfg"
fi
dotnet example/bin/Debug/net10.0/Example.dll
