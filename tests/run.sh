#!/bin/bash
# Builds every project and runs every test on a clean checkout: installs what is missing from
# Debian, starts PostgreSQL and loads the schemas into the database "caisse".
set -e
cd "$(dirname "$0")/.."
export LANG=C.UTF-8
manque=""
for paquet in mono-complete xvfb xauth libgdiplus postgresql fonts-dejavu-core python3-aiosmtpd poppler-utils; do
	dpkg -s $paquet > /dev/null 2>&1 || manque="$manque $paquet"
done
if [ -n "$manque" ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $manque > /dev/null
fi
pg_ctlcluster $(ls /etc/postgresql | sort -n | tail -1) main start 2> /dev/null || true
su postgres -c "psql -q -v ON_ERROR_STOP=1 -v mdp=caisse" <<'FIN'
DROP DATABASE IF EXISTS caisse;
DROP ROLE IF EXISTS caisse;
CREATE ROLE caisse LOGIN PASSWORD :'mdp';
CREATE DATABASE caisse OWNER caisse;
FIN
for schema in Port/src/Port.sql stubs/schema.sql ImpressionDirectSaisieBar/src/ImpressionDirect.SaisieBar.sql; do
	PGPASSWORD=caisse psql -q -v ON_ERROR_STOP=1 -h localhost -U caisse -d caisse -f $schema
done
dotnet build FrontEnd.slnx
mono --debug ${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Debug/net48/Tests.exe
