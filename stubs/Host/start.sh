#!/usr/bin/env bash
# The start (stand-in for the phone): builds once, runs the replacement server on a free local port and the host pointed at it; typed or piped lines go to the host, the server's lines ([mail] ...) come out with the screen.
set -euo pipefail
root="$(cd "$(dirname "$0")/../.." && pwd)"
export MSBUILDDISABLENODEREUSE=1
for project in stubs/ApiServer/ApiServer.csproj stubs/Host/Host.csproj; do
	log="$(dotnet build "$root/$project" -nologo -v q 2>&1)" || { echo "$log" >&2; exit 1; }
done

exec 3< <(exec dotnet "$root/stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll" --port 0 </dev/null)
server=$!
trap 'kill "$server" 2>/dev/null || true' EXIT
url=""
while read -r line <&3; do
	echo "$line"
	if [[ $line =~ listening\ on\ ([^ ]+) ]]; then
		url="${BASH_REMATCH[1]}"
		break
	fi
done
if [ -z "$url" ]; then
	echo "[start] the server did not start" >&2
	exit 1
fi
cat <&3 &

dotnet "$root/stubs/Host/bin/Debug/net10.0/Host.dll" --api "$url"
