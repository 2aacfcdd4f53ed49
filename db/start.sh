#!/usr/bin/env bash
# Installs Debian's MariaDB where it is missing, starts it on loopback, loads the schema
# and the app's user (reached through PELSATRA_DB, see README.md).
set -e
cd "$(dirname "$0")"
if ! dpkg -s mariadb-server >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
printf '[mysqld]\nbind-address = 127.0.0.1\n' > /etc/mysql/mariadb.conf.d/99-pelsatra.cnf
service mariadb status >/dev/null 2>&1 || service mariadb start
mariadb < licencas_db.sql
mariadb -e "CREATE USER IF NOT EXISTS 'pelsatra'@'127.0.0.1' IDENTIFIED BY 'pelsatra';
GRANT ALL ON licencas_db.* TO 'pelsatra'@'127.0.0.1';"
