#!/bin/bash
# Builds, then runs Program.exe under Mono in a temporary game folder against stubs/gb.py.
cd "$(dirname "$0")" && dotnet build -v q -nologo || exit 1
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
game=$(mktemp -d) m=$game/gamedata/messages pass=0 fail=0
mkdir -p $m && touch $m/stale.txt
trap 'kill $gb $app; rm -rf $game' EXIT
within() { local i; for i in $(seq $1); do eval "$2" && return; sleep 1; done; false; }
check() { if within 40 "$2"; then ((++pass)); else echo "FAIL: $1"; ((++fail)); fi; }
post() { curl -sf --noproxy '*' --data-urlencode "name=$1" --data-urlencode "message=$2" 127.0.0.1:$port; }
is() { printf %s "$2" | iconv -t cp1251 | cmp -s - $m/$1; }
ticks() { grep -o Tick $game/out | wc -l; }
(cd $game && MONO_IOMAP=all http_proxy=http://127.0.0.1:$port exec mono $OLDPWD/bin/Debug/net48/Program.exe > out) & app=$!
check 'guestbook down' 'grep -qs RegExp $game/out'
python3 stubs/gb.py $port 2>/dev/null & gb=$!
within 10 "curl -s --noproxy '*' 127.0.0.1:$port"
check 'empty guestbook' '[ $(grep -c "RegExp is failed" $game/out) -gt 1 ] && [ ! -e $m/stale.txt ]'
post Иван 'Привет, <b>мир</b>'; post Petr second
check 'two entries' 'is 1.txt "Иван: Привет, мир." && is 2.txt "Petr: second."'
post Anna third
check 'third entry' 'is 3.txt "Anna: third."'
polls=$(ticks)
check 'no 4.txt on next poll' '[ $(ticks) -ge $((polls + 2)) ] && [ ! -e $m/4.txt ]'
echo "$pass passed, $fail failed"
((!fail))
