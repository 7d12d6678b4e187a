# Sourced by the start and test commands: what the program needs from stubs/ on this machine.
top=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
export MONO_IOMAP=all LANG=zh_CN.UTF-8 DISPLAY=:99
export LD_LIBRARY_PATH="$top/stubs/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export LD_PRELOAD="$top/stubs/lib/libioctlpty.so"
export PATH="$top/stubs/bin:$PATH"
export MONO_CONFIG="$top/run/mono.config"
