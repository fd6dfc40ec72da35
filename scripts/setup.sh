#!/usr/bin/env bash
# Installs what the project needs on a Debian machine (idempotent).
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
SUDO=""; [ "$(id -u)" -ne 0 ] && SUDO="sudo"
$SUDO apt-get update -qq
# libgdiplus (System.Drawing under Mono) and fonts-dejavu-core draw the pages of the document engine stand-ins
$SUDO apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx libgdiplus fonts-dejavu-core >/dev/null
# python3 (Debian 12: 3.11, whose smtpd module is the SMTP server the e-mail notification test starts on loopback)
command -v python3 >/dev/null || $SUDO apt-get install -y -qq python3 >/dev/null
# slapd (OpenLDAP) and ldap-utils: the LDAP server that the user import tests start on loopback with their own configuration
$SUDO apt-get install -y -qq slapd ldap-utils >/dev/null
# gcc and libpam0g-dev build stubs/Logon, the stand-in for Windows' logon that checks this machine's accounts through PAM
$SUDO apt-get install -y -qq gcc libpam0g-dev >/dev/null
command -v dotnet >/dev/null || { echo "setup.sh: the dotnet SDK is needed on PATH" >&2; exit 1; }
# s3rver (Amazon S3) and azurite (Azure Blob): local servers that the file system tests start on loopback
command -v npm >/dev/null || $SUDO apt-get install -y -qq nodejs npm >/dev/null
(cd "$(dirname "$0")/../tools/node" && npm ci --no-audit --no-fund --loglevel=error)
