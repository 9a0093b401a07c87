/*
 * Tests BuildTheme: building the group table F_Sales over dimension tables made beforehand,
 * dropping a theme together with its dimensions, describing group tables, and listing a theme's
 * dimensions. Theme rebuilds the same model for any namespace, so setup and test use separate
 * object instances that share physical table names. Database tests run inside Db.WithTables with
 * the full table list.
 */
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.Runtime.Metadata.Model.Table;
using Xunit;

namespace VALRELIO.BI.DW.Tests
{
    public class ThemeTests
    {
        /// <summary>
        /// The first four entries are the group table and the non-date dimension tables, which the
        /// delete test checks with Take(4). The date tables come last.
        /// </summary>
        private static readonly string[] Tables = { "F_Sales", "T_Th_Item", "T_Th_Group", "T_Th_Enum", "D_Date_Day", "D_Date_Month", "D_Date_Year" };

        /// <summary>
        /// 主题：分组F_Sales引用实体、枚举、日期维度，指标为数值（两位小数、整数）与文本
        /// </summary>
        private static ThemeInfo Theme(string nameSpace)
        {
            GroupInfo group = Model.Group("F_Sales", Model.Entity(nameSpace, "T_Th"), Model.Single(nameSpace, DimType.EnumDim, "T_Th_Enum", "Code"), Model.Date(nameSpace));
            group.Measures.Add(new MeasureInfo { DwField = "Amount", Format = "#,##0.00", Property = { DataType = { BasicType = BasicDataType.Decimal } } });
            group.Measures.Add(new MeasureInfo { DwField = "Qty", Format = "#,##0", Property = { DataType = { BasicType = BasicDataType.Integer } } });
            group.Measures.Add(new MeasureInfo { DwField = "Note", Property = { DataType = { BasicType = BasicDataType.String } } });
            // The theme's own Namespace is always Sales; the parameter only reaches the
            // dimensions.
            ThemeInfo theme = new ThemeInfo { Namespace = "Sales" };
            theme.Groups.Add(group);
            return theme;
        }

        /// <summary>
        /// 以另一命名空间的同一模型建好维度表，主题所用的维度在本进程中未曾登记，如同新进程
        /// </summary>
        private static void CreateDims()
        {
            foreach (IDimInfo dim in new BuildTheme(Model.Ds).GetAllDim(Theme("Setup")))
            {
                // BuildDimByDate creates the date tables, and the BuildDim call that follows does
                // nothing for a date dimension.
                if (dim.DimType == DimType.DateDim)
                {
                    new BuildDimByDate(Model.Ds).Create(dim);
                }
                new BuildDim(Model.Ds).Create(dim);
            }
        }

        [Fact]
        public void Create_ThemeWithUnregisteredDims_BuildsGroupTableWithKeysAndMeasures()
        {
            Db.WithTables(Tables, () =>
            {
                CreateDims();
                new BuildTheme(Model.Ds).Create(Theme("Fresh"));

                // There is one key column per dimension, from its lowest level, then
                // sys_load_time, then the measures. Decimal with two decimals gives numeric(15,2),
                // Integer gives numeric(15,0), and String gives varchar(255). Keys are NOT NULL,
                // and measures are nullable.
                Assert.Equal("item_id integer NOT NULL, code integer NOT NULL, day_id integer NOT NULL, sys_load_time timestamp without time zone, "
                    + "amount numeric(15,2), qty numeric(15,0), note character varying(255)", Db.Columns("F_Sales"));
                // Entity and enum keys reference sys_key, while the date key references day_id,
                // since date level tables have no sys_key. The group's code column is an integer
                // although the enum table's code is text.
                Assert.Equal("FOREIGN KEY (code) REFERENCES t_th_enum(sys_key); FOREIGN KEY (day_id) REFERENCES d_date_day(day_id); "
                    + "FOREIGN KEY (item_id) REFERENCES t_th_item(sys_key)", Db.Constraints("F_Sales"));
            });
        }

        [Fact]
        public void Delete_Theme_DropsGroupTablesThenItsDimsExceptTheDateDim()
        {
            Db.WithTables(Tables, () =>
            {
                CreateDims();
                new BuildTheme(Model.Ds).Create(Theme("Setup"));

                // Deleting with a model built for another namespace still drops the tables created
                // under Setup. Only the date tables survive.
                new BuildTheme(Model.Ds).Delete(Theme("Fresh"));

                Assert.DoesNotContain(Tables.Take(4), Db.Exists);
                Assert.True(Db.Exists("D_Date_Day"));
            });
        }

        [Fact]
        public void GetDataTable_Theme_DescribesGroupTables()
        {
            ThemeInfo theme = Theme("Sales");
            ((DimInfo)theme.Groups[0].Dims[0].DimInfo).HieInfos.Add(new HieInfo());

            // The empty hierarchy added after the populated one leaves the lowest level at the
            // item, so Item_Id stays the key column.
            IDataTableInfo table = new BuildTheme(Model.Ds).GetDataTable(theme).Single();
            Assert.Equal("Sales.F_Sales", table.FullName);
            Assert.Equal(new[] { "Item_Id", "Code", "Day_Id", "SYS_LOAD_TIME", "Amount", "Qty", "Note" }, table.Columns.Select(m => m.Name));
            Assert.Equal(new[] { "Sales.T_Th_Item", "Sales.T_Th_Enum", "Sales.D_Date_Day" }, table.ForeignKeys.Select(m => m.MasterTableName));

            // This overload builds one group's table under the given namespace instead of the
            // theme's.
            Assert.Equal("Other.F_Sales", new BuildTheme(Model.Ds).GetDataTable(theme.Groups[0], "Other").FullName);
        }

        [Fact]
        public void GetAllDim_ListsEachDimOnce()
        {
            ThemeInfo theme = Theme("Sales");
            // The second group repeats the enum and date dimensions, which GetAllDim lists once
            // each, in first-seen order.
            theme.Groups.Add(Model.Group("F_Other", theme.Groups[0].Dims[1].DimInfo, theme.Groups[0].Dims[2].DimInfo));

            List<IDimInfo> dims = new BuildTheme(Model.Ds).GetAllDim(theme);

            Assert.Equal(theme.Groups[0].Dims.Select(m => m.DimInfo), dims);
        }

        [Fact]
        public void GroupColumns_TakeEachHierarchysFirstLevelAndUnreferencedLevelsOncePerTable_LeavingTheDimWhole()
        {
            DimInfo dim = Model.Entity("Sales", "T_Nr");
            // Two levels outside every hierarchy share the table T_Nr_Color.
            dim.LevelInfos.Add(new EntityLevelInfo { DwTable = "T_Nr_Color", DwKey = "Color_Code", DwValue = "Color", SourceKey = "C", SourceValue = "C" });
            dim.LevelInfos.Add(new EntityLevelInfo { DwTable = "T_Nr_Color", DwKey = "Shade_Code", DwValue = "Shade", SourceKey = "S", SourceValue = "S" });
            ThemeInfo theme = new ThemeInfo { Namespace = "Sales" };
            theme.Groups.Add(Model.Group("F_Nr", dim));

            IDataTableInfo table = new BuildTheme(Model.Ds).GetDataTable(theme)[0];

            // Item_Id comes from the hierarchy's Index 0 level and Color_Code from the first
            // unreferenced level of T_Nr_Color. Shade_Code is skipped because that table already
            // has a column, and the upper level Group_Code gets none.
            Assert.Equal(new[] { "Item_Id", "Color_Code", "SYS_LOAD_TIME" }, table.Columns.Select(m => m.Name));
            Assert.Equal(new[] { "Sales.T_Nr_Item", "Sales.T_Nr_Color" }, table.ForeignKeys.Select(m => m.MasterTableName));
            // Building the description neither adds levels to the dimension nor removes any.
            Assert.Equal(4, dim.LevelInfos.Count);
        }

        [Fact]
        public void GroupColumns_DimsWhoseKeysShareANameEachGetTheirColumn()
        {
            ThemeInfo theme = new ThemeInfo { Namespace = "Sales" };
            theme.Groups.Add(Model.Group("F_Two", Model.Single("Sales", DimType.EnumDim, "T_A", "Code"), Model.Single("Sales", DimType.EnumDim, "T_B", "Code")));

            IDataTableInfo table = new BuildTheme(Model.Ds).GetDataTable(theme)[0];

            // The second key, also named Code, is numbered Code1 as AddColumn does on a clash.
            // Each key still references its own table.
            Assert.Equal(new[] { "Code", "Code1" }, table.ForeignKeys.Select(m => m.ColumnName));
            Assert.Equal(new[] { "Sales.T_A", "Sales.T_B" }, table.ForeignKeys.Select(m => m.MasterTableName));
        }
    }
}
