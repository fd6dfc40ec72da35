#!/usr/bin/env bash
# Builds Enterprise.sln, then serves each web application on 127.0.0.1: fastcgi-mono-server4 behind
# nginx (scripts/nginx.conf.template), one pair per application. Prints the URLs; Ctrl-C stops all.
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$(pwd)

# One entry per application: "name port site-folder" (the Mono FastCGI server listens on port+1000).
APPS=("DocumentUltimate-examples 8081 examples/DocumentUltimate")
[ -f 001_GleamTech/site/Web.config ] && APPS+=("FileVista 8080 001_GleamTech/site")

dotnet build Enterprise.sln -nologo -v q -clp:ErrorsOnly

RUN=$(mktemp -d)
PIDS=()
stop() {
    trap - EXIT INT TERM
    for pid in "${PIDS[@]}"; do kill "$pid" 2>/dev/null || true; done
    wait 2>/dev/null || true
    rm -rf "$RUN"
}
trap stop EXIT INT TERM

for app in "${APPS[@]}"; do
    read -r name port site <<<"$app"
    dir="$RUN/$name"
    mkdir -p "$dir/tmp"
    chmod -R 1777 "$dir/tmp"
    sed -e "s#@PORT@#$port#g" -e "s#@FASTCGI_PORT@#$((port + 1000))#g" -e "s#@SITE@#$ROOT/$site#g" -e "s#@RUN@#$dir#g" \
        scripts/nginx.conf.template > "$dir/nginx.conf"
    MONO_IOMAP=all fastcgi-mono-server4 "/applications=/:$ROOT/$site/" "/socket=tcp:127.0.0.1:$((port + 1000))" > "$dir/fastcgi.log" 2>&1 &
    PIDS+=($!)
    nginx -c "$dir/nginx.conf" > "$dir/nginx.log" 2>&1 &
    PIDS+=($!)
    echo "$name: http://127.0.0.1:$port/  (logs: $dir)"
done

echo "Press Ctrl-C to stop."
wait
