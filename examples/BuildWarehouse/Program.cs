/*
 * Builds a small BI model in code: a two-level product entity dimension, a one-level channel enum
 * dimension, a day-month-year date dimension, and a sales theme whose single group refers to all
 * three and carries two measures. It creates the tables on data source DW, printing a CREATE TABLE
 * statement for each table description, and then drops them. Date dimensions go through
 * BuildDimByDate, because BuildDim leaves their tables alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.BI.Common;
using VALRELIO.BI.DW;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace BuildWarehouse
{
    /// <summary>
    /// 示例：在代码中建立BI模型，在数据源DW上建表并打印建表语句，然后全部删除
    /// </summary>
    class Program
    {
        static void Main()
        {
            const string ds = "DW";

            // 产品实体维度：产品 → 类别
            DimInfo product = new DimInfo { Namespace = "Demo", DimType = DimType.DataSourceEntityDim };
            EntityLevelInfo item = new EntityLevelInfo { DwTable = "D_Product", DwKey = "Product_Id", DwValue = "Product_Name", SourceKey = "PRODUCT_ID", SourceValue = "PRODUCT_NAME" };
            EntityLevelInfo category = new EntityLevelInfo { DwTable = "D_Category", DwKey = "Category_Id", DwValue = "Category_Name", SourceKey = "CATEGORY_ID", SourceValue = "CATEGORY_NAME" };
            product.LevelInfos.Add(item);
            product.LevelInfos.Add(category);
            HieInfo productHie = new HieInfo();
            // Index 0 marks the lowest level, which MinLevel returns. ForeignKey names the column
            // added to D_Product that references the category table.
            productHie.LevelRefs.Add(new LevelRefInfo { Index = 0, ForeignKey = "Category_Key", LevelInfo = item });
            // The top level has no ForeignKey, so D_Category gets no reference column.
            productHie.LevelRefs.Add(new LevelRefInfo { Index = 1, LevelInfo = category });
            product.HieInfos.Add(productHie);

            // 渠道枚举维度
            DimInfo channel = new DimInfo { Namespace = "Demo", DimType = DimType.EnumDim };
            channel.LevelInfos.Add(new LevelInfo { DwTable = "D_Channel", DwKey = "Channel_Code", DwValue = "Channel_Name" });

            // 日期维度：日 → 月 → 年，每一级别以外键指向上一级别
            DimInfo date = new DimInfo { Namespace = "Demo", DimType = DimType.DateDim };
            HieInfo dateHie = new HieInfo();
            string[] names = { "Day", "Month", "Year" };
            for (int i = 0; i < names.Length; i++)
            {
                DateLevelInfo level = new DateLevelInfo { DwTable = "D_Date_" + names[i], DwKey = names[i] + "_Id", DwValue = names[i] + "_Desc" };
                date.LevelInfos.Add(level);
                // For i = 0, Day gets Month_Id, and for i = 1, Month gets Year_Id. Each names the
                // next level's key. Year, the last level, gets null and so no reference column.
                dateHie.LevelRefs.Add(new LevelRefInfo { Index = i, ForeignKey = i < names.Length - 1 ? names[i + 1] + "_Id" : null, LevelInfo = level });
            }
            date.HieInfos.Add(dateHie);

            // 销售主题：一个分组引用三个维度，两个指标
            GroupInfo sales = new GroupInfo { DwTable = "F_Sales" };
            foreach (IDimInfo dim in new[] { product, channel, date })
            {
                sales.Dims.Add(new DimRefInfo { DimInfo = dim });
            }
            // The nested initializer sets the data type on the Property object the measure already
            // holds. Going by the tests, a Decimal measure with two decimals becomes
            // numeric(15,2), and a String measure becomes varchar(255).
            sales.Measures.Add(new MeasureInfo { DwField = "Amount", Format = "#,##0.00", Property = { DataType = { BasicType = BasicDataType.Decimal } } });
            sales.Measures.Add(new MeasureInfo { DwField = "Remark", Property = { DataType = { BasicType = BasicDataType.String } } });
            ThemeInfo theme = new ThemeInfo { Namespace = "Demo" };
            theme.Groups.Add(sales);

            BuildDim buildDim = new BuildDim(ds);
            BuildDimByDate buildDate = new BuildDimByDate(ds);
            BuildTheme buildTheme = new BuildTheme(ds);
            // Dimension tables are built before the theme because F_Sales holds foreign keys to
            // them.
            buildDim.Create(product);
            buildDim.Create(channel);
            buildDate.Create(date);
            buildTheme.Create(theme);

            // BuildDim.GetDataTable also describes the date dimension's level tables, so one
            // builder covers all three dimensions. The theme's group tables come last.
            List<IDataTableInfo> tables = new[] { product, channel, date }.SelectMany(m => buildDim.GetDataTable(m)).ToList();
            tables.AddRange(buildTheme.GetDataTable(theme));
            foreach (string sql in tables.GetCreateTable())
            {
                Console.WriteLine(sql + ";");
            }

            // 删除主题时一并删除其引用的维度，日期维度除外
            buildTheme.Delete(theme);
            // BuildDim.Delete skips date tables too, so only BuildDimByDate drops them.
            buildDate.Delete(date);
        }
    }
}
