#!/usr/bin/env bash
# Builds EmailSend and the SQL Server stand-in, starts the stand-in and aiosmtpd on this machine,
# and runs EmailSend.exe as a user does, in a temporary folder.
cd "$(dirname "$0")/.." || exit 2
root=$PWD
dotnet build src > /dev/null && dotnet build stubs/SqlServer > /dev/null || { echo "build failed"; exit 1; }
tmp=$(mktemp -d)
sqlite3 "$tmp/EmailReport.db" < src/EmailReport.sql
sqlite3 "$tmp/EmailReport.db" <<'SQL'
.param set :user 'reporter'
.param set :pwd 'secret'
.param set :server 'localhost'
INSERT INTO EmailBase VALUES (:user, :pwd, :server);
.param set :to 'first@mail.example'
INSERT INTO ReportTo VALUES (:to);
.param set :to 'second@mail.example'
INSERT INTO ReportTo VALUES (:to);
SQL
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$tmp/EmailReport.db" > "$tmp/sqlserver.log" 2>&1 &
sqlserver=$!
PYTHONUNBUFFERED=1 /usr/bin/aiosmtpd -n -l localhost:25 > "$tmp/smtp.log" 2>&1 &
smtp=$!
trap 'kill $sqlserver $smtp; rm -rf "$tmp"' EXIT
for port in 1433 25; do
    for i in $(seq 100); do (exec 3<>/dev/tcp/localhost/$port) 2>/dev/null && break; sleep 0.2; done
done
cd "$tmp" && printf '%%PDF-1.4 monthly figures\n' > 'd:\report.pdf'
passed=0; failed=0
check() { if [ "$2" = 0 ]; then echo "PASS: $1"; passed=$((passed + 1)); else echo "FAIL: $1"; failed=$((failed + 1)); fi; }

mono "$root/src/bin/Debug/net48/EmailSend.exe"; rc=$?
mail=$(sed -n '/MESSAGE FOLLOWS/,/END MESSAGE/p' smtp.log)
attachment=$(awk '/^content-disposition: attachment/ { a = 1; next } a && /^--/ { exit } a' <<< "$mail" | tr -d ' \n' | base64 -d)
[ $rc = 0 ] && grep -qx 'To: first@mail.example' <<< "$mail" && grep -qx 'Subject: Monthly Report.' <<< "$mail" &&
    grep -q '^From: .*<report.sender@mail.example>$' <<< "$mail" && [ "$attachment" = "$(cat 'd:\report.pdf')" ]
check "the report goes to the first recipient, with its subject and the file attached" $?

sqlite3 EmailReport.db 'DELETE FROM ReportTo'
mono "$root/src/bin/Debug/net48/EmailSend.exe" 2> /dev/null; rc=$?
[ $rc != 0 ] && [ "$(grep -c 'MESSAGE FOLLOWS' smtp.log)" = 1 ]
check "with no recipient the program fails and sends no mail" $?

echo "$passed passed, $failed failed"
[ $failed = 0 ]
