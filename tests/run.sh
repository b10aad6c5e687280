#!/usr/bin/env bash
# Builds LeitorCC and runs it under mono on copies of the sample card in stubs/, one case a job.
cd "$(dirname "$0")/.." || exit 1
dotnet build -nologo -v q LeitorCC.csproj || exit 1
export MONO_IOMAP=all
exe=$PWD/bin/Debug/net48/LeitorCC.exe
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
cp stubs/card.txt stubs/photo.png "$tmp"/
sed 's/^AddressPinTries=.*/AddressPinTries=2/' stubs/card.txt > "$tmp/card-2-tries.txt"
export PTEID_CARD=$tmp/card.txt
passed=0
failed=0

check() {  # name, got, expected
    if [ "$2" = "$3" ]; then
        passed=$((passed + 1))
    else
        failed=$((failed + 1))
        printf 'FAIL: %s\n--- expected:\n%s\n--- got:\n%s\n' "$1" "$3" "$2"
    fi
}

run() {  # folder, then the tool's arguments; prints cc_info.txt less mono's byte-order mark
    mkdir -p "$1"
    (cd "$1" && mono "$exe" "${@:2}" > /dev/null)
    [ -f "$1/cc_info.txt" ] && sed '1s/^\xEF\xBB\xBF//' "$1/cc_info.txt"
}

identity='Ana Maria Sousa Ferreira
123456789
12345678 0 ZZ4
31 12 2030
F
15 03 1985'
address='Rua das Flores Lote 12 3 Esq
Lisboa
1200-195'

check "right PIN: identity and address" "$(run "$tmp/right" "$tmp/right" 1234)" "$identity
$address"
check "right PIN: photo saved in the folder as an image" \
    "$(od -An -tx1 -N8 "$tmp/right/cc_picture.jpg" 2>&1)" " 89 50 4e 47 0d 0a 1a 0a"
check "wrong PIN: identity only" "$(run "$tmp/wrong" "$tmp/wrong" 9999)" "$identity"
check "2 tries left: identity only" \
    "$(PTEID_CARD=$tmp/card-2-tries.txt run "$tmp/tries" "$tmp/tries" 1234)" "$identity"
check "folder without PIN: error line" "$(run "$tmp/nopin" "$tmp/nopin")" \
    "ERROR: Unexpected error: Index was outside the bounds of the array."
run "$tmp/none"
check "no arguments: nothing written" "$(ls -A "$tmp/none")" ""

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
