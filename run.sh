#!/usr/bin/env bash
# Installs what is missing (Mono, PostgreSQL), builds everything, starts PostgreSQL, the SQL Server
# stand-in and the SMTP stand-in, then runs all tests (bash run.sh test) or the example (bash run.sh example), and stops
# them after.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null || ! command -v pg_ctlcluster >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete postgresql
fi

pids=()
stop() {
  kill "${pids[@]}" 2>/dev/null || true
  pg_ctlcluster 15 main stop || true
}
trap stop EXIT

wait_for_port() {
  for _ in $(seq 100); do
    (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    sleep 0.2
  done
  echo "nothing listens on port $1" >&2
  return 1
}

# PostgreSQL behind the SQL Server stand-in, with a new database each run.
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
su postgres -c "psql -q -c \"ALTER ROLE postgres PASSWORD 'standin'\""
su postgres -c "dropdb --if-exists --force veltadex && createdb veltadex"
su postgres -c "psql -q -v ON_ERROR_STOP=1 -d veltadex" < stubs/SqlServerStandIn/schema.sql

dotnet build stubs/SqlServerStandIn
dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll 14330 \
  "Host=127.0.0.1;Username=postgres;Password=standin;Database=veltadex" &
pids+=($!)
wait_for_port 14330

# SMTP stand-in, keeping each message it receives as a .eml file in SMTP_STANDIN_MAIL.
export SMTP_STANDIN_MAIL="${SMTP_STANDIN_MAIL:-$(mktemp -d)}"
dotnet build stubs/SmtpStandIn
dotnet stubs/SmtpStandIn/bin/Debug/net10.0/SmtpStandIn.dll 2525 "$SMTP_STANDIN_MAIL" &
pids+=($!)
wait_for_port 2525

case "${1:-test}" in
  test) dotnet test tests ;;
  example) dotnet build example && mono example/bin/Debug/net48/Example.exe ;;
  *) echo "usage: bash run.sh [test|example]" >&2; exit 2 ;;
esac
