#!/usr/bin/env bash
# Installs what start.sh and tests/run.sh need when it is missing (Debian: mono-complete, xvfb,
# xauth, python3-pyftpdlib).
set -euo pipefail
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null \
   || ! /usr/bin/python3 -c 'import pyftpdlib' 2>/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete xvfb xauth python3-pyftpdlib >/dev/null
fi
