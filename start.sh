#!/usr/bin/env bash
# Starts the stand-in server of stubs/ (http://127.0.0.1:5001; the SMS codes appear in its output)
# and the portal (http://127.0.0.1:5000). Ctrl+C stops both.
cd "$(dirname "$0")"
trap 'kill 0' EXIT
dotnet run --project stubs/Stubs.csproj &
dotnet run --project src/Client.csproj --urls http://127.0.0.1:5000
