#!/usr/bin/env bash
# Installs what the project needs on a Debian machine (idempotent).
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
SUDO=""; [ "$(id -u)" -ne 0 ] && SUDO="sudo"
$SUDO apt-get update -qq
$SUDO apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx >/dev/null
command -v dotnet >/dev/null || { echo "setup.sh: the dotnet SDK is needed on PATH" >&2; exit 1; }
