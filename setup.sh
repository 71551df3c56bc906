#!/usr/bin/env bash
# Installs what the build, the tests and the example need (Mono, Xvfb, MariaDB), starts MariaDB
# and creates the database and user of the hibernate.cfg.xml files. Safe to run again.
set -e
missing=""
command -v mono >/dev/null || missing="$missing mono-complete"
command -v xvfb-run >/dev/null || missing="$missing xvfb"
command -v mariadbd >/dev/null || command -v mysqld >/dev/null || missing="$missing mariadb-server"
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
service mariadb start
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS lorvetro;
CREATE USER IF NOT EXISTS 'lorvetro'@'localhost' IDENTIFIED BY 'lorvetro';
CREATE USER IF NOT EXISTS 'lorvetro'@'127.0.0.1' IDENTIFIED BY 'lorvetro';
GRANT ALL PRIVILEGES ON lorvetro.* TO 'lorvetro'@'localhost';
GRANT ALL PRIVILEGES ON lorvetro.* TO 'lorvetro'@'127.0.0.1';
SQL
