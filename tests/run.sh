#!/usr/bin/env bash
# Builds the program and the kernel32 stand-in, then runs each job through the built exe
# as its users start it: windows under Xvfb, editors and kernel32 from stubs/.
[ -n "$DISPLAY" ] || exec xvfb-run -a bash "$0" "$@"
cd "$(dirname "$0")/.." || exit 1
dotnet build src -nologo -v q || exit 1
gcc -shared -fPIC -o stubs/libkernel32.so stubs/kernel32.c || exit 1
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
file="$tmp/a file.txt"; echo text > "$file"
passed=0; failed=0

run() { PATH="$PWD/stubs:$PATH" LD_PRELOAD="$PWD/stubs/libkernel32.so" timeout 60 mono "${exe:-src/bin/Debug/net48/Program.exe}" "$@"; }
# the message as the browser extension sends it: a 4-byte little-endian length, then the UTF-8 JSON
message() { perl -e 'print pack("V", length $ARGV[0]), $ARGV[0]' "$1"; }
# runs the exe in the background, waits for its message box's OK button and answers it with Return;
# prints whether it appeared, the exit code and what the program printed
answered() {
    local id
    run "$@" > "$tmp/out" 2> /dev/null < /dev/null & local pid=$!
    id=$(timeout 30 xdotool search --sync --onlyvisible --name '^OK$' | head -1)
    [ -n "$id" ] && xdotool windowfocus --sync "$id" key Return
    wait $pid; echo "window:${id:+yes} rc:$? $(cat "$tmp/out")"
}
check() {
    if [ "$2" = "$3" ]; then passed=$((passed + 1)); echo "ok: $1"
    else failed=$((failed + 1)); echo "FAIL: $1: got [$2], wanted [$3]"; fi
}

timeout 60 mono src/bin/Debug/net48/Program.exe > /dev/null 2>&1 & pid=$!
check "no arguments: Form1 appears" \
    "$(timeout 30 xdotool search --sync --onlyvisible --name '^Form1$' > /dev/null && echo shown)" shown
kill $pid

check "command line: EditPlus opens the file with -e" \
    "$(run "{\"FilePath\": \"$file\", \"Editor\": \"EditPlus\"}")" "editplus [-e] [$file]"

# a copy of the exe whose config.ini names the editor by a full path, longer than 16 characters
cp -r src/bin/Debug/net48 "$tmp/bin"; printf '[Editor]\r\neditplus=%s\r\n' "$PWD/stubs/editplus" > "$tmp/bin/config.ini"
check "command line: EditPlus found by a long path in config.ini" \
    "$(exe="$tmp/bin/Program.exe" run "{\"FilePath\": \"$file\", \"Editor\": \"EditPlus\"}")" "editplus [-e] [$file]"

check "browser extension: notepad opens the file from standard input" \
    "$(message "{\"FilePath\": \"$file\", \"Editor\": \"notepad\"}" | run chrome-extension://test/)" "notepad [$file]"

check "missing target: message box, no editor" \
    "$(answered "{\"FilePath\": \"$tmp/none.txt\", \"Editor\": \"EditPlus\"}")" "window:yes rc:0 "

check "editor not in config.ini: message box, no editor" \
    "$(answered "{\"FilePath\": \"$file\", \"Editor\": \"vim\"}")" "window:yes rc:0 "
check "no editor in the message: message box, no editor" \
    "$(answered "{\"FilePath\": \"$file\"}")" "window:yes rc:0 "

check "unreadable message: error box, no editor" \
    "$(answered "{\"FilePath\": \"$file\", \"Editor\"")" "window:yes rc:0 "

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
