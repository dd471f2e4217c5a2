#!/usr/bin/env bash
# Installs what is missing (Mono), builds everything, then runs all tests (bash run.sh test) or the
# example (bash run.sh example).
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi

case "${1:-test}" in
  test) dotnet test tests ;;
  example) dotnet build example && mono example/bin/Debug/net48/Example.exe ;;
  *) echo "usage: bash run.sh [test|example]" >&2; exit 2 ;;
esac
