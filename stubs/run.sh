#!/usr/bin/env bash
# Runs COMMAND... beside the stand-ins, both on 127.0.0.1: Azurite, the blob storage server, on port 10000,
# and stubs/MigrationService, the Migration Services API's stand-in, on port 5080, whose console lines show
# here. Stops both afterwards and exits with the command's code.
set -e
export MSBUILDDISABLENODEREUSE=1 UseSharedCompilation=false
here=$(cd "$(dirname "$0")" && pwd)
[ -x "$here/node_modules/.bin/azurite-blob" ] || (cd "$here" && npm ci --no-audit --no-fund)
dotnet build "$here/MigrationService" --nologo -v q
storage=$(mktemp -d)
"$here/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 --location "$storage" --silent --disableTelemetry &
azurite=$!
Logging__LogLevel__Default=Warning dotnet "$here/MigrationService/bin/Debug/net10.0/MigrationService.dll" --urls http://127.0.0.1:5080 &
service=$!
trap 'kill $azurite $service; wait $azurite $service; rm -rf "$storage"' EXIT
for port in 10000 5080; do
    for _ in $(seq 60); do
        (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
        sleep 1
    done
done
export MIGRATION_SERVICE_URL=http://127.0.0.1:5080
set +e
"$@"
exit $?
