/*
 * Shared fixtures: Model builds fresh BI models with fixed table and column names. Db runs SQL on
 * the DW PostgreSQL database through Npgsql and returns the first column of each row as strings.
 * Tests pass a model to the builders and then use Db to read the catalog or to drop tables around
 * the test.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using VALRELIO.Runtime.Metadata.Model.BI;
using Xunit;

// 测试共用同一数据库中的表，依次运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALRELIO.BI.DW.Tests
{
    /// <summary>
    /// 测试用的BI模型
    /// </summary>
    static class Model
    {
        /// <summary>
        /// Names the data source given to the builders, and completes the environment variable
        /// ConnectionStrings__DW that Db connects with.
        /// </summary>
        public const string Ds = "DW";

        /// <summary>
        /// 实体维度：层次 {prefix}_Item（外键Group_Key）→ {prefix}_Group；上级级别先加入
        /// </summary>
        public static DimInfo Entity(string nameSpace, string prefix)
        {
            DimInfo dim = new DimInfo { Namespace = nameSpace, DimType = DimType.DataSourceEntityDim };
            EntityLevelInfo group = new EntityLevelInfo { DwTable = prefix + "_Group", DwKey = "Group_Code", DwValue = "Group_Name", SourceKey = "GROUP_CODE", SourceValue = "GROUP_NAME" };
            // The lower-case source key item_id tests the case-insensitive ID rule, giving an
            // integer key. GROUP_CODE yields a text key.
            EntityLevelInfo item = new EntityLevelInfo { DwTable = prefix + "_Item", DwKey = "Item_Id", DwValue = "Item_Name", SourceKey = "item_id", SourceValue = "ITEM_NAME" };
            dim.LevelInfos.Add(group);
            dim.LevelInfos.Add(item);
            HieInfo hie = new HieInfo();
            // Index 1 is added before Index 0, so MinLevel must sort by Index to find the item
            // level. Only the item carries a ForeignKey.
            hie.LevelRefs.Add(new LevelRefInfo { Index = 1, LevelInfo = group });
            hie.LevelRefs.Add(new LevelRefInfo { Index = 0, ForeignKey = "Group_Key", LevelInfo = item });
            dim.HieInfos.Add(hie);
            return dim;
        }

        /// <summary>
        /// 单级别维度（枚举、数据字典、父子）
        /// </summary>
        public static DimInfo Single(string nameSpace, DimType dimType, string table, string key)
        {
            DimInfo dim = new DimInfo { Namespace = nameSpace, DimType = dimType };
            // Every kind gets an EntityLevelInfo with source and parent fields filled, so DimType
            // alone decides which ones the builders use.
            dim.LevelInfos.Add(new EntityLevelInfo { DwTable = table, DwKey = key, DwValue = "Name", SourceKey = "ORG_ID", SourceValue = "ORG_NAME", DwParentKey = "Parent_Id" });
            return dim;
        }

        /// <summary>
        /// 日期维度：层次 日 → 月 → 年
        /// </summary>
        public static DimInfo Date(string nameSpace)
        {
            DimInfo dim = new DimInfo { Namespace = nameSpace, DimType = DimType.DateDim };
            HieInfo hie = new HieInfo();
            string[] names = { "Day", "Month", "Year" };
            for (int i = 0; i < names.Length; i++)
            {
                DateLevelInfo level = new DateLevelInfo { DwTable = "D_Date_" + names[i], DwKey = names[i] + "_Id", DwValue = names[i] + "_Desc" };
                dim.LevelInfos.Add(level);
                // Day gets Month_Id, Month gets Year_Id, and Year gets null.
                hie.LevelRefs.Add(new LevelRefInfo { Index = i, ForeignKey = i < names.Length - 1 ? names[i + 1] + "_Id" : null, LevelInfo = level });
            }
            dim.HieInfos.Add(hie);
            return dim;
        }

        /// <summary>
        /// Adds one DimRefInfo per argument, in order, which sets the order of key columns in the
        /// group table.
        /// </summary>
        public static GroupInfo Group(string table, params IDimInfo[] dims)
        {
            GroupInfo group = new GroupInfo { DwTable = table };
            foreach (IDimInfo dim in dims)
            {
                group.Dims.Add(new DimRefInfo { DimInfo = dim });
            }
            return group;
        }
    }

    /// <summary>
    /// 读取数据库 DW 中的实际结构
    /// </summary>
    static class Db
    {
        public static List<string> Query(string sql)
        {
            List<string> rows = new List<string>();
            // A new connection is opened for every query.
            using (NpgsqlConnection connection = new NpgsqlConnection(Environment.GetEnvironmentVariable("ConnectionStrings__" + Model.Ds)))
            {
                connection.Open();
                using (NpgsqlDataReader reader = new NpgsqlCommand(sql, connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Database NULL becomes a null entry, and any other value becomes its
                        // ToString text.
                        rows.Add(reader.IsDBNull(0) ? null : reader.GetValue(0).ToString());
                    }
                }
            }
            return rows;
        }

        public static bool Exists(string table)
        {
            // to_regclass yields NULL when the name resolves to no table. Unquoted names fold to
            // lower case, so D_Date_Day finds d_date_day.
            return Query("SELECT to_regclass('" + table + "')::text")[0] != null;
        }

        /// <summary>
        /// 字段：名称 类型 [NOT NULL]
        /// </summary>
        public static string Columns(string table)
        {
            // attnum > 0 skips system columns and NOT attisdropped skips dropped ones. Rows follow
            // column position.
            return string.Join(", ", Query("SELECT attname || ' ' || format_type(atttypid, atttypmod) || CASE WHEN attnotnull THEN ' NOT NULL' ELSE '' END"
                + " FROM pg_attribute WHERE attrelid = '" + table + "'::regclass AND attnum > 0 AND NOT attisdropped ORDER BY attnum"));
        }

        /// <summary>
        /// 约束（主键、外键）定义
        /// </summary>
        public static string Constraints(string table)
        {
            // contype DESC puts p before f, so the primary key comes first and foreign keys follow
            // by constraint name.
            return string.Join("; ", Query("SELECT pg_get_constraintdef(oid) FROM pg_constraint WHERE conrelid = '" + table + "'::regclass ORDER BY contype DESC, conname"));
        }

        /// <summary>
        /// 运行前后删除所列的表，测试只留下它自己的结果
        /// </summary>
        public static void WithTables(string[] tables, Action test)
        {
            // IF EXISTS lets the first drop pass when the tables are absent. CASCADE also removes
            // foreign keys elsewhere that point at them.
            string drop = "DROP TABLE IF EXISTS " + string.Join(", ", tables) + " CASCADE";
            Query(drop);
            try
            {
                test();
            }
            finally
            {
                // Runs even when an assertion throws, so no test leaves its tables behind.
                Query(drop);
            }
        }
    }
}
