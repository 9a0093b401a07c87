#!/usr/bin/env bash
# 启动数据仓库所用的 PostgreSQL 15（Debian），缺少时安装；建角色 dw（密码 dw）与数据库 dw。可重复运行。
set -euo pipefail

if [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql-15
fi
if ! pg_lsclusters -h | grep -q '^15 *main '; then
    pg_createcluster 15 main
fi
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start

psql_postgres() {
    su postgres -c "psql -v ON_ERROR_STOP=1 -tAc \"$1\""
}
if [ -z "$(psql_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'dw'")" ]; then
    psql_postgres "CREATE ROLE dw LOGIN PASSWORD 'dw'"
fi
if [ -z "$(psql_postgres "SELECT 1 FROM pg_database WHERE datname = 'dw'")" ]; then
    psql_postgres "CREATE DATABASE dw OWNER dw"
fi
