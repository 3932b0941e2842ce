#!/usr/bin/env bash
# Installs from Debian's packages what is missing and starts what the broker needs: PostgreSQL (in
# place of SQL Server, database ms03), Redis, RabbitMQ, and MariaDB behind the ODBC DSN wamp.
# Safe to run again.
set -e
cd "$(dirname "$0")"

missing=""
for p in postgresql redis-server rabbitmq-server mariadb-server odbc-mariadb unixodbc; do
    dpkg -s $p >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

# /run outlives a restored machine here: drop PostgreSQL's socket lock when no server holds it.
pgrep -x postgres >/dev/null || rm -f /var/run/postgresql/.s.PGSQL.*.lock
for s in postgresql redis-server rabbitmq-server mariadb; do
    service $s start
done
until pg_isready -q; do sleep 1; done
until redis-cli ping >/dev/null 2>&1; do sleep 1; done
until rabbitmq-diagnostics -q check_port_connectivity >/dev/null 2>&1; do sleep 1; done
until mysqladmin ping >/dev/null 2>&1; do sleep 1; done

# The code names server SRVRALVORIXK: point it at this machine.
grep -q SRVRALVORIXK /etc/hosts || echo "127.0.0.1 SRVRALVORIXK" >> /etc/hosts

# The role and password of the code's connection string; ms03 is loaded when it is created.
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname = 'sa'\"" | grep -q 1 ||
    su postgres -c "psql -qc \"CREATE ROLE sa LOGIN PASSWORD '<password>'\""
if ! su postgres -c "psql -qtAc \"SELECT 1 FROM pg_database WHERE datname = 'ms03'\"" | grep -q 1; then
    su postgres -c "psql -qc 'CREATE DATABASE ms03 OWNER sa'"
    PGPASSWORD='<password>' psql -q -h 127.0.0.1 -U sa -d ms03 -v ON_ERROR_STOP=1 -f stubs/ms03.sql
fi

# loadDatMysql's DSN: MariaDB's root logs in through the socket.
grep -q '^\[wamp\]' /etc/odbc.ini 2>/dev/null ||
    printf '[wamp]\nDriver=MariaDB Unicode\nSocket=/run/mysqld/mysqld.sock\n' >> /etc/odbc.ini
