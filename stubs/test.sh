#!/usr/bin/env bash
# The test command: readies the machine (stubs/setup.sh), then builds and runs the tests with the stand-ins.
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
bash "$top/stubs/setup.sh"
. "$top/stubs/env.sh"
cd "$top"
DOTNET_CLI_UI_LANGUAGE=en dotnet test TorlaTo.sln
