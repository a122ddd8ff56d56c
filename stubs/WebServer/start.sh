# Stand-in for the game's update and crash-report web services: makes and trusts a local certificate, maps updates.example and reports.example to this machine, builds the stand-in and starts it on https port 443 in the background. Run as root: bash stubs/WebServer/start.sh
set -euo pipefail
cd "$(dirname "$0")"

UPDATE_DIR="${UPDATE_DIR:-$PWD/updates}"
REPORT_DIR="${REPORT_DIR:-$PWD/reports}"
mkdir -p certs "$UPDATE_DIR" "$REPORT_DIR"

# A small CA and a server certificate for both host names, made once on this machine.
if [ ! -f certs/server.crt ] || [ ! -f certs/server.key ] || [ ! -f certs/ca.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=Cuby WebServer stand-in CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
    -keyout certs/ca.key -out certs/ca.crt 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=updates.example" \
    -keyout certs/server.key -out certs/server.csr 2>/dev/null
  printf 'subjectAltName=DNS:updates.example,DNS:reports.example\nbasicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' > certs/server.ext
  openssl x509 -req -days 30 -in certs/server.csr -CA certs/ca.crt -CAkey certs/ca.key -CAcreateserial \
    -extfile certs/server.ext -out certs/server.crt 2>/dev/null
fi

# Trust the CA for the run (.NET on Linux reads the system store through OpenSSL).
CA_LINK=/usr/local/share/ca-certificates/cuby-webserver-standin.crt
if ! cmp -s certs/ca.crt "$CA_LINK"; then
  cp certs/ca.crt "$CA_LINK"
  update-ca-certificates >/dev/null
fi

# Point the host names at this machine.
for HOST in updates.example reports.example; do
  if ! grep -Eq "^[^#]*[[:space:]]$HOST([[:space:]]|\$)" /etc/hosts; then
    echo "127.0.0.1 updates.example reports.example" >> /etc/hosts
    break
  fi
done

dotnet build WebServer.csproj -c Release -nologo -v q >/dev/null

# Stop a server this script started before.
if [ -f webserver.pid ] && kill -0 "$(cat webserver.pid)" 2>/dev/null; then
  kill "$(cat webserver.pid)"
  sleep 1
fi

nohup dotnet bin/Release/net10.0/WebServer.dll --UpdateDir="$UPDATE_DIR" --ReportDir="$REPORT_DIR" \
  --CertFile=certs/server.crt --KeyFile=certs/server.key > webserver.log 2>&1 &
echo $! > webserver.pid

# Wait until it answers over verified TLS (any HTTP status counts).
for _ in $(seq 1 60); do
  CODE=$(curl -s -o /dev/null -w '%{http_code}' --max-time 2 https://updates.example/files/ || true)
  if [ "$CODE" != "000" ]; then
    echo "WebServer stand-in running (pid $(cat webserver.pid)), log: $PWD/webserver.log"
    exit 0
  fi
  sleep 0.5
done
echo "WebServer stand-in did not answer; see $PWD/webserver.log" >&2
exit 1
