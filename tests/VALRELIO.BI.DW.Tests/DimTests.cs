/*
 * Runs BuildDim and BuildDimByDate against the DW database and reads back columns, constraints and
 * indexes through Db as text, lower-cased as PostgreSQL stores unquoted names. Each database test
 * hands its tables to Db.WithTables, which drops them before and after the test. The other tests
 * inspect only the IDataTableInfo descriptions and the AddColumn and AddForeignKey helpers.
 */
using System.Collections.Generic;
using System.Linq;
using VALRELIO.BI.Common;
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.Runtime.Metadata.Model.Table;
using Xunit;

namespace VALRELIO.BI.DW.Tests
{
    public class DimTests
    {
        private static readonly string[] DateTables = { "D_Date_Day", "D_Date_Month", "D_Date_Year" };

        [Fact]
        public void Create_EntityDim_BuildsLevelTablesForeignKeyAndLowestLevelIndex()
        {
            DimInfo dim = Model.Entity("Sales", "T_Ent");
            // An empty hierarchy placed first checks that MinLevel skips it and still finds
            // T_Ent_Item as the lowest level.
            dim.HieInfos.Insert(0, new HieInfo());
            Db.WithTables(new[] { "T_Ent_Item", "T_Ent_Group" }, () =>
            {
                new BuildDim(Model.Ds).Create(dim);

                // item_id is an integer because its source key contains ID, while group_code stays
                // text. Each level table gets sys_timestamp and a sys_key. The item table also
                // gets group_key from its hierarchy ForeignKey.
                Assert.Equal("item_id integer NOT NULL, item_name character varying(255) NOT NULL, sys_timestamp timestamp without time zone, sys_key integer NOT NULL, group_key integer NOT NULL",
                    Db.Columns("T_Ent_Item"));
                Assert.Equal("group_code character varying(255) NOT NULL, group_name character varying(255) NOT NULL, sys_timestamp timestamp without time zone, sys_key integer NOT NULL",
                    Db.Columns("T_Ent_Group"));
                // The level reference points at the upper table's sys_key, not at Group_Code.
                Assert.Equal("PRIMARY KEY (sys_key); FOREIGN KEY (group_key) REFERENCES t_ent_group(sys_key)", Db.Constraints("T_Ent_Item"));
                // The lowest level should carry an index on its key and sys_timestamp. The idx
                // filter leaves out the primary key's own index.
                Assert.Equal(new[] { "CREATE INDEX idx_t_ent_item ON public.t_ent_item USING btree (item_id, sys_timestamp)" },
                    Db.Query("SELECT indexdef FROM pg_indexes WHERE tablename = 't_ent_item' AND indexname LIKE 'idx%'"));
            });
        }

        [Fact]
        public void Create_EnumDataDictAndPaternityDims_BuildTheirTables()
        {
            Db.WithTables(new[] { "T_Enum", "T_Dict", "T_Org" }, () =>
            {
                BuildDim buildDim = new BuildDim(Model.Ds);
                buildDim.Create(Model.Single("Sales", DimType.EnumDim, "T_Enum", "Code"));
                buildDim.Create(Model.Single("Sales", DimType.DataDictDim, "T_Dict", "Code"));
                buildDim.Create(Model.Single("Sales", DimType.DataSourcePaternityDim, "T_Org", "Org_Id"));

                // The enum and data dictionary keys stay text even though SourceKey ORG_ID
                // contains ID, while the paternity key org_id is an integer. Of the three tables,
                // only those two get sys_display.
                Assert.Equal("code character varying(255) NOT NULL, name character varying(255) NOT NULL, sys_display character varying(255) NOT NULL, sys_timestamp timestamp without time zone, sys_key integer NOT NULL",
                    Db.Columns("T_Enum"));
                // The dictionary table gets a nullable text p_id and sys_parent_key, not the
                // Parent_Id named by DwParentKey.
                Assert.Equal("code character varying(255) NOT NULL, p_id character varying(255), sys_display character varying(255) NOT NULL, sys_timestamp timestamp without time zone, sys_key integer NOT NULL, sys_parent_key integer",
                    Db.Columns("T_Dict"));
                // The paternity table takes parent_id from DwParentKey as a NOT NULL integer and
                // adds sys_parent_key.
                Assert.Equal("org_id integer NOT NULL, parent_id integer NOT NULL, name character varying(255) NOT NULL, sys_timestamp timestamp without time zone, sys_key integer NOT NULL, sys_parent_key integer",
                    Db.Columns("T_Org"));
                // None of the three gets a foreign key, not even for sys_parent_key.
                Assert.All(new[] { "T_Enum", "T_Dict", "T_Org" }, m => Assert.Equal("PRIMARY KEY (sys_key)", Db.Constraints(m)));
            });
        }

        [Fact]
        public void Create_DateDim_BuildsLevelTablesWithKeysBetweenLevels_WhichBuildDimSkips()
        {
            DimInfo dim = Model.Date("Time");
            Db.WithTables(DateTables, () =>
            {
                new BuildDim(Model.Ds).Create(dim);
                // BuildDim.Create leaves a date dimension untouched.
                Assert.False(Db.Exists("D_Date_Day"));

                new BuildDimByDate(Model.Ds).Create(dim);
                // Date level tables are keyed by their own DwKey, with no sys_key, and each
                // reference column points at the next level's key.
                Assert.Equal("PRIMARY KEY (day_id); FOREIGN KEY (month_id) REFERENCES d_date_month(month_id)", Db.Constraints("D_Date_Day"));
                Assert.Equal("PRIMARY KEY (month_id); FOREIGN KEY (year_id) REFERENCES d_date_year(year_id)", Db.Constraints("D_Date_Month"));
                // Year, the top level, has only its key and description.
                Assert.Equal("year_id integer NOT NULL, year_desc character varying(255) NOT NULL", Db.Columns("D_Date_Year"));

                new BuildDim(Model.Ds).Delete(dim);
                Assert.True(Db.Exists("D_Date_Day"));

                new BuildDimByDate(Model.Ds).Delete(dim);
                Assert.DoesNotContain(DateTables, Db.Exists);
            });
        }

        [Fact]
        public void Delete_EntityDim_DropsItsTables()
        {
            DimInfo dim = Model.Entity("Sales", "T_Del");
            Db.WithTables(new[] { "T_Del_Item", "T_Del_Group" }, () =>
            {
                new BuildDim(Model.Ds).Create(dim);
                new BuildDim(Model.Ds).Delete(dim);

                Assert.False(Db.Exists("T_Del_Item"));
                Assert.False(Db.Exists("T_Del_Group"));
            });
        }

        [Fact]
        public void GetDataTable_DateDim_DescribesItsLevelTables()
        {
            List<IDataTableInfo> tables = new BuildDim(Model.Ds).GetDataTable(Model.Date("Time"));

            Assert.Equal(DateTables, tables.Select(m => m.DbTableName));
            IDataTableInfo day = tables[0];
            // FullName joins the dimension's Namespace and the level's DwTable with a dot.
            Assert.Equal("Time.D_Date_Day", day.FullName);
            // Month_Id is the reference column from the hierarchy's ForeignKey. It is typed Int32,
            // like the key it points at.
            Assert.Equal(new[] { "Day_Id", "Day_Desc", "Month_Id" }, day.Columns.Select(m => m.Name));
            Assert.Equal(new[] { DbType.Int32, DbType.String, DbType.Int32 }, day.Columns.Select(m => m.DbType));
            Assert.Equal("Day_Id", day.PrimaryKey.Columns.Single().ColumnName);
            Assert.Equal("Time.D_Date_Month", day.ForeignKeys.Single().MasterTableName);
            Assert.Empty(tables[2].ForeignKeys);
        }

        [Fact]
        public void GetSourceDbType_IdInTheSourceNameGivesInteger_ButInADateDimOnlyTheKey()
        {
            // 实体维度：源字段名含ID（不分大小写）为整数，否则为文本
            IDataTableInfo item = new BuildDim(Model.Ds).GetDataTable(Model.Entity("Sales", "T_Rule"))[1];
            // The item table is at index 1 because Model.Entity adds the group level first.
            Assert.Equal(new[] { DbType.Int32, DbType.String }, item.Columns.Take(2).Select(m => m.DbType));

            // 日期维度：只有级别键为整数
            DimInfo date = Model.Date("Time");
            ((DateLevelInfo)date.LevelInfos[2]).DwValue = "Year_Id_Text";
            // Year_Id_Text contains Id but stays String, since in a date dimension only the level
            // key is an integer.
            IDataTableInfo year = new BuildDimByDate(Model.Ds).GetDataTable(date)[2];
            Assert.Equal(new[] { DbType.Int32, DbType.String }, year.Columns.Select(m => m.DbType));
        }

        [Fact]
        public void AddColumn_TakesTheNextFreeNameWhenTheNameIsTaken()
        {
            // CreateTable starts an empty description named T in namespace Sales.
            IDataTableInfo table = "Sales".CreateTable("T");

            Assert.Equal("Code", table.AddColumn("Code", DbType.String));
            Assert.Equal("Code1", table.AddColumn("Code", DbType.Int32));
            // Names clash regardless of case: CODE collides with Code and Code1, so a 2 is
            // appended to the caller's spelling. The default length is 255, and an explicit 10 is
            // kept.
            Assert.Equal("CODE2", table.AddColumn("CODE", DbType.Int32, 10));
            Assert.Equal(new[] { 255, 255, 10 }, table.Columns.Select(m => m.Length));
        }

        [Fact]
        public void AddForeignKey_AddsTheColumnTypedLikeTheMasterOnlyWhenMissing()
        {
            IDataTableInfo master = "Sales".CreateTable("M");
            master.AddColumn("M_Code", DbType.String, 20);
            IDataTableInfo table = "Sales".CreateTable("T");
            table.AddColumn("Own_Code", DbType.String);

            // The first call adds M_Code with the master's length of 20. The second call reuses
            // the existing Own_Code, leaving two columns and two foreign keys to Sales.M.
            table.AddForeignKey("M_Code", "M_Code", master);
            table.AddForeignKey("Own_Code", "M_Code", master);

            Assert.Equal(new[] { "Own_Code", "M_Code" }, table.Columns.Select(m => m.Name));
            Assert.Equal(20, table.Columns["M_Code"].Length);
            Assert.Equal(2, table.ForeignKeys.Count(m => m.MasterTableName == "Sales.M"));
        }
    }
}
