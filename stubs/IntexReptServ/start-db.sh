#!/usr/bin/env bash
# 替身数据库：在本机启动MariaDB(未运行时)，建INTEX库、替身用户和表结构；可重复运行。
set -e
cd "$(dirname "$0")"
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
    mkdir -p /run/mysqld
    chown mysql:mysql /run/mysqld
    [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql >/dev/null
    (mariadbd --user=mysql >/tmp/mariadbd.log 2>&1 &)
    for i in $(seq 30); do
        mariadb-admin ping --silent >/dev/null 2>&1 && break
        sleep 1
    done
fi
mariadb < intex.sql
