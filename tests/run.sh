#!/usr/bin/env bash
# Builds BackupMod into a made-up application folder and runs it there as the README says.
cd "$(dirname "$0")/.."
T=$(mktemp -d); A=$T/app; B=$T/backup; P=0; F=0
dotnet build -v q -o $A || { echo "0 passed, 1 failed"; exit 1; }
run() { (cd $A && MONO_IOMAP=all mono BackupMod.exe "$@"); }
check() { if eval "$2"; then P=$((P+1)); else F=$((F+1)); echo "FAIL: $1"; fi; }

run && check "no argument: IndexOutOfRange is logged" 'grep -q IndexOutOfRangeException "$A/PP Log.log"'

mkdir $A/data $A/cache $A/ca; echo d > $A/data/d.txt; echo e > $A/ca/e.txt; echo c > $A/cache/c.txt
for f in a.txt x.records archive.records; do echo 1 > $A/$f; done
ln -s nowhere $A/gone.txt
run $B
check "a locked file is logged by its full name" 'grep -q "$A/gone.txt" "$A/PP Log.log"'
check "first backup copies files, data/ and ca/, not cache/" '[ -f $B/a.txt -a -f $B/data/d.txt -a -f $B/ca/e.txt -a ! -e $B/cache ]'

rm $A/gone.txt
echo 2 > $A/x.records; echo 2 > $A/archive.records; touch -d '-3 hours' $B/x.records $B/archive.records
echo mine > $B/a.txt; touch -d '+1 hour' $B/a.txt
run $B
check "changed files are copied again" 'grep -q 2 $B/x.records && grep -q 2 $B/archive.records'
check "one timestamped copy per changed hour, none of archive.records" '[ $(ls $B | grep -c "^[0-9]*_x.records$") = 2 -a -z "$(ls $B | grep _archive)" ]'
check "a newer backup copy is left as it is" 'grep -q mine $B/a.txt'

rm -rf $T
echo "$P passed, $F failed"
[ $F = 0 ]
