/*
 * Builds table structures in memory and turns lists of them into PostgreSQL DDL strings that the
 * caller runs. Every AddColumn overload ends in one private method that renames a clashing column
 * instead of failing. Foreign keys are emitted apart from CREATE TABLE, so all tables can be
 * created first and constraints added after, and constraints dropped before tables.
 */
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace VALRELIO.BI.Common
{
    /// <summary>
    /// 表结构的构建，及其PostgreSQL建表、删表语句
    /// </summary>
    public static class GSqlHelper
    {
        /// <summary>
        /// 创建空表结构
        /// </summary>
        public static IDataTableInfo CreateTable(this string nameSpace, string name)
        {
            return new DataTableInfo(nameSpace, name);
        }

        /// <summary>
        /// 添加字段，字段名已存在时依次取 name1、name2…
        /// </summary>
        /// <returns>实际添加的字段名</returns>
        public static string AddColumn(this IDataTableInfo table, string name, DbType dbType)
        {
            // The default length comes from GetLen, which gives 15 for Decimal and 255 otherwise,
            // and the column is NOT NULL.
            return AddColumn(table, name, dbType, GetLen(dbType), false);
        }

        public static string AddColumn(this IDataTableInfo table, string name, DbType dbType, bool isNullable)
        {
            return AddColumn(table, name, dbType, GetLen(dbType), isNullable);
        }

        public static string AddColumn(this IDataTableInfo table, string name, DbType dbType, int length)
        {
            return AddColumn(table, name, dbType, length, false);
        }

        private static string AddColumn(IDataTableInfo table, string name, DbType dbType, int length, bool isNullable)
        {
            string columnName = name;
            // Suffixes are appended to the original name: with CODE and CODE1 present, CODE
            // becomes CODE2. Matching ignores case, so code also clashes with CODE.
            for (int i = 1; table.Columns.ContainsKey(columnName); i++)
            {
                columnName = name + i;
            }
            table.Columns.Add(new DataColumnInfo { Name = columnName, DbType = dbType, Length = length, IsNullable = isNullable });
            // Later keys must use this returned name, which may differ from the one asked for.
            return columnName;
        }

        /// <summary>
        /// 添加系统字段：时间戳
        /// </summary>
        public static void AddSystemColumn(this IDataTableInfo table)
        {
            AddColumn(table, "SYS_TIMESTAMP", DbType.DateTime, true);
        }

        /// <summary>
        /// 添加代理键SYS_KEY
        /// </summary>
        public static void AddSysKey(this IDataTableInfo table, string dwKey)
        {
            AddColumn(table, "SYS_KEY", DbType.Int32);
        }

        /// <summary>
        /// 添加父项代理键SYS_PARENT_KEY
        /// </summary>
        public static void AddSysPerentKey(this IDataTableInfo table, string dwKey)
        {
            AddColumn(table, "SYS_PARENT_KEY", DbType.Int32, true);
        }

        /// <summary>
        /// 添加分组的加载时间字段
        /// </summary>
        public static void AddLoadTimeColumn(this IDataTableInfo table)
        {
            AddColumn(table, "SYS_LOAD_TIME", DbType.DateTime, true);
        }

        public static void AddPrimaryKey(this IDataTableInfo table, string column)
        {
            table.PrimaryKey.Columns.Add(new KeyColumnInfo { ColumnName = column });
        }

        /// <summary>
        /// 添加外键，本表无该字段时按主表字段的类型添加
        /// </summary>
        public static void AddForeignKey(this IDataTableInfo table, string column, string masterColumn, IDataTableInfo masterTable)
        {
            // An existing column keeps its own type, while a missing one copies the master
            // column's DbType and Length as NOT NULL. If the master column is missing, the indexer
            // throws KeyNotFoundException.
            if (!table.Columns.ContainsKey(column))
            {
                IDataColumnInfo master = masterTable.Columns[masterColumn];
                AddColumn(table, column, master.DbType, master.Length);
            }
            table.ForeignKeys.Add(new ForeignKeyInfo { ColumnName = column, MasterColumnName = masterColumn, MasterTable = masterTable });
        }

        public static List<string> GetCreateTable(this List<IDataTableInfo> tables)
        {
            List<string> sqls = new List<string>();
            foreach (IDataTableInfo table in tables)
            {
                List<string> lines = table.Columns.Select(GetColumnSql).ToList();
                // The PRIMARY KEY clause appears only when key columns exist, in the order they
                // were added.
                if (table.PrimaryKey.Columns.Count > 0)
                {
                    lines.Add("PRIMARY KEY (" + string.Join(", ", table.PrimaryKey.Columns.Select(m => m.ColumnName)) + ")");
                }
                // Uses DbTableName, without namespace, e.g. CREATE TABLE T (ID integer NOT NULL,
                // PRIMARY KEY (ID)).
                sqls.Add(string.Format("CREATE TABLE {0} ({1})", table.DbTableName, string.Join(", ", lines)));
            }
            return sqls;
        }

        /// <summary>
        /// The referenced tables must exist, so run these after the CREATE TABLE statements.
        /// </summary>
        public static List<string> GetCreateFK(this List<IDataTableInfo> tables)
        {
            return GetFKSql(tables, "ALTER TABLE {0} ADD CONSTRAINT {1} FOREIGN KEY ({2}) REFERENCES {3} ({4})");
        }

        /// <summary>
        /// Run these before GetDropTable's statements, because PostgreSQL refuses to drop a table
        /// that a foreign key still references.
        /// </summary>
        public static List<string> GetDropFK(this List<IDataTableInfo> tables)
        {
            return GetFKSql(tables, "ALTER TABLE {0} DROP CONSTRAINT {1}");
        }

        public static List<string> GetDropTable(this List<IDataTableInfo> tables)
        {
            return tables.Select(m => "DROP TABLE " + m.DbTableName).ToList();
        }

        private static List<string> GetFKSql(List<IDataTableInfo> tables, string format)
        {
            // Constraint names are FK_, the table and the column, e.g. SALES and DATE_KEY give
            // FK_SALES_DATE_KEY, so create and drop name the same constraint.
            return tables.SelectMany(table => table.ForeignKeys.Select(fk => string.Format(format, table.DbTableName,
                "FK_" + table.DbTableName + "_" + fk.ColumnName, fk.ColumnName, fk.MasterTable.DbTableName, fk.MasterColumnName))).ToList();
        }

        private static string GetColumnSql(IDataColumnInfo column)
        {
            string type;
            // DbType values other than String, Decimal and DateTime all become integer.
            switch (column.DbType)
            {
                case DbType.String:
                    type = "varchar(" + column.Length + ")";
                    break;
                case DbType.Decimal:
                    // AddColumn never sets Scale, so a Decimal added there renders with scale 0,
                    // e.g. decimal(15, 0).
                    type = "decimal(" + column.Length + ", " + column.Scale + ")";
                    break;
                case DbType.DateTime:
                    type = "timestamp";
                    break;
                default:
                    type = "integer";
                    break;
            }
            return column.Name + " " + type + (column.IsNullable ? "" : " NOT NULL");
        }

        /// <summary>
        /// 默认字段长度
        /// </summary>
        private static int GetLen(DbType dbType)
        {
            return dbType == DbType.Decimal ? 15 : 255;
        }
    }
}
