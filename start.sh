#!/usr/bin/env bash
# Runs Cuby: bash start.sh client|server|master
# Maps the game's host names to this machine, builds, starts the master/login server stand-in
# (stubs/MasterServer) in the background unless it is running, then runs the game client (client),
# the dedicated server (server: Cuby ServerConsole), or nothing more (master).
set -euo pipefail
cd "$(dirname "$0")"
ROOT="$PWD"

MODE="${1:-}"
case "$MODE" in
  client|server|master) ;;
  *) echo "usage: bash start.sh client|server|master" >&2; exit 2 ;;
esac

MASTER_DIR="$ROOT/stubs/MasterServer"
MASTER_DLL="$MASTER_DIR/bin/Release/net10.0/MasterServer.dll"
MASTER_PID="$MASTER_DIR/master.pid"
MASTER_LOG="$MASTER_DIR/master.log"
GAME="$ROOT/Cuby/bin/Release/net10.0/Cuby"

# The game's host names go to this machine.
MISSING=""
for HOST in gamehost.example game.example masterserver.example updates.example reports.example; do
  grep -Eq "^[^#]*[[:space:]]$HOST([[:space:]]|\$)" /etc/hosts || MISSING="$MISSING $HOST"
done
if [ -n "$MISSING" ]; then
  if [ -w /etc/hosts ]; then
    echo "127.0.0.1$MISSING" >> /etc/hosts
  else
    echo "127.0.0.1$MISSING" | sudo tee -a /etc/hosts >/dev/null
  fi
fi

dotnet build "$MASTER_DIR/MasterServer.csproj" -c Release -nologo -v q
if [ "$MODE" != master ]; then
  # Published as one framework-dependent file (see Cuby.csproj) into the game folder: the updater
  # copies that file alone to the temp folder and starts it from there.
  dotnet publish "$ROOT/Cuby/Cuby.csproj" -c Release --use-current-runtime -nologo -v q \
    -o "$ROOT/Cuby/bin/Release/net10.0"
fi

# The master stand-in, once: a live pid in the pid file that runs MasterServer means it is up.
master_running() {
  [ -f "$MASTER_PID" ] && kill -0 "$(cat "$MASTER_PID")" 2>/dev/null \
    && tr '\0' ' ' < "/proc/$(cat "$MASTER_PID")/cmdline" 2>/dev/null | grep -q MasterServer
}
if master_running; then
  echo "Master server stand-in already running (pid $(cat "$MASTER_PID")), log: $MASTER_LOG"
else
  nohup dotnet "$MASTER_DLL" "$MASTER_DIR/accounts.txt" > "$MASTER_LOG" 2>&1 &
  echo $! > "$MASTER_PID"
  for _ in $(seq 1 50); do
    grep -q "listening" "$MASTER_LOG" 2>/dev/null && break
    master_running || break
    sleep 0.2
  done
  if ! grep -q "listening" "$MASTER_LOG" 2>/dev/null; then
    echo "Master server stand-in did not start; see $MASTER_LOG" >&2
    exit 1
  fi
  echo "Master server stand-in running (pid $(cat "$MASTER_PID")), log: $MASTER_LOG"
fi

case "$MODE" in
  client) exec "$GAME" ;;
  server) exec "$GAME" ServerConsole ;;
esac
