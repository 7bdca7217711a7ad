#!/usr/bin/env bash
# Stand-in for MYOB's ODBC driver and company file (AFM stubs/Myob): sets them up on this machine (run as root; safe to run again).
# - installs unixODBC, the SQLite ODBC driver, sqlite3 and gcc when missing;
# - builds the dialect shim (myob_shim.c) in front of the SQLite ODBC driver into /usr/local/lib/afm-myob/libmyobodbc.so;
# - registers it with odbcinst as the driver MYOAU1001 (ConfigHelper's default MyobDriver) and the DSN MYOB_AccountRight_2011;
# - creates the sample company file bin/Sample.myo (a SQLite database: schema.sql + sample.sql) beside this script.
# Settings (fennevia.AFM.Myob.dll.config): MyobDriver=MYOAU1001, MyobDatafilePath=<this folder>/bin/Sample.myo.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
driver_name=MYOAU1001
dsn_name=MYOB_AccountRight_2011
lib_dir=/usr/local/lib/afm-myob

missing=()
for pkg in unixodbc unixodbc-dev libsqliteodbc sqlite3 libsqlite3-dev gcc libc6-dev; do
  dpkg -s "$pkg" >/dev/null 2>&1 || missing+=("$pkg")
done
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

sqlite_odbc="$(dpkg -L libsqliteodbc | grep '/libsqlite3odbc\.so$' | head -1)"
[ -n "$sqlite_odbc" ] || { echo "libsqliteodbc: libsqlite3odbc.so not found" >&2; exit 1; }
sqlite_odbc="$(readlink -f "$sqlite_odbc")"

mkdir -p "$lib_dir"
gcc -shared -fPIC -O2 -Wall -o "$lib_dir/libmyobodbc.so" "$here/myob_shim.c" \
  -DSQLITEODBC_PATH="\"$sqlite_odbc\"" -Wl,--no-as-needed "$sqlite_odbc" -Wl,-rpath,"$(dirname "$sqlite_odbc")" -lsqlite3 -ldl

odbcinst -u -d -n "$driver_name" >/dev/null 2>&1 || true
odbcinst -i -d -r >/dev/null <<EOF
[$driver_name]
Description=Stand-in MYOB ODBC driver (SQLite company file, AFM stubs/Myob)
Driver=$lib_dir/libmyobodbc.so
Setup=$lib_dir/libmyobodbc.so
EOF
odbcinst -u -s -l -n "$dsn_name" >/dev/null 2>&1 || true
odbcinst -i -s -l -r >/dev/null <<EOF
[$dsn_name]
Description=Stand-in MYOB AccountRight 2011 data source (AFM stubs/Myob)
Driver=$driver_name
EOF

mkdir -p "$here/bin"
rm -f "$here/bin/Sample.myo"
cat "$here/schema.sql" "$here/sample.sql" | sqlite3 "$here/bin/Sample.myo"
echo "MYOB stand-in ready: driver $driver_name, DSN $dsn_name, sample company file $here/bin/Sample.myo"
