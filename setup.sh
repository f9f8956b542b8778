#!/usr/bin/env bash
# Installs and starts what the tests and the example need (Debian, as root).
set -e
export DEBIAN_FRONTEND=noninteractive
apt-get update -q
apt-get install -y -q mono-complete xvfb libgdiplus libsqlite3-0 mariadb-server postgresql unixodbc odbc-postgresql

service mariadb start
mysql -e "CREATE DATABASE IF NOT EXISTS backend_test;
  CREATE USER IF NOT EXISTS 'backend'@'localhost' IDENTIFIED BY 'backend';
  GRANT ALL ON backend_test.* TO 'backend'@'localhost';"

service postgresql start
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'backend_test'\"" | grep -q 1 \
  || su postgres -c "createdb backend_test"

# The ODBC data source that the tests use, to the PostgreSQL server.
cat > /etc/odbc.ini <<'INI'
[backend_test]
Driver=PostgreSQL Unicode
Servername=localhost
Port=5432
Database=backend_test
Username=postgres
Password=postgres
INI
