/*
 * Turns a theme's groups into fact-table definitions and runs their DDL against the data source
 * named at construction. Each group becomes one table with a foreign-key column for each
 * referenced dimension level, a load-time column and a column for each measure. To build that
 * table, BuildDim first builds the dimension tables, which registers them in the shared
 * BIDatatableInfoContainer, and the referenced tables are then read back from there. Create runs
 * every CREATE TABLE before any foreign key; Delete drops the foreign keys before the tables and
 * then deletes each distinct dimension the theme uses.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Runtime.Metadata.Utils;
using VALRELIO.BI.Common;
using VALRELIO.Runtime.DataService;

namespace VALRELIO.BI.DW
{
    /// <summary>
    /// 创建Theme表  分组模型
    /// </summary>
    public class BuildTheme : IBuildTheme
    {
        /// <summary>
        /// 数据库名称
        /// </summary>
        private string dsName;

        /// <summary>
        /// Shared singleton: group tables find the dimension tables that the dimension builders
        /// registered here, so a dimension must be built before any group that references it.
        /// </summary>
        private BIDatatableInfoContainer _dwDataTableContainer = BIDatatableInfoContainer.Instance;

        private BuildTheme()
        { 
        
        }

        public BuildTheme(string dsName)
        {
            this.dsName = dsName;
        }
        /// <summary>
        /// 创建
        /// </summary>
        /// <param name="theme"></param>
        /// <returns></returns>
        public bool Create(IThemeInfo theme)
        {
            List<IDataTableInfo> dataTables = GetDataTable(theme);

            // Tables are created first and foreign keys added afterwards, so every referenced
            // table exists when its constraint is created.
            List<string> sqls = dataTables.GetCreateTable();
            sqls.AddRange(dataTables.GetCreateFK());

            foreach (string sql in sqls)
            {
                // Statements run one by one, and the method returns true whenever none of them
                // throws.
                GSqlDataAccess.ExecuteNonQuery(dsName, sql, null);
            }

            return true;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="theme"></param>
        /// <returns></returns>
        public bool Update(IThemeInfo theme)
        {
            
            return true;
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="theme"></param>
        /// <returns></returns>
        public bool Delete(IThemeInfo theme)
        {
            // The table definitions are rebuilt from the metadata rather than read from the
            // database, and this also rebuilds and re-registers the dimension tables.
            List<IDataTableInfo> dataTables = GetDataTable(theme);

            // This reverses the order used by Create: constraints go first so that no table is
            // dropped while another still references it.
            List<string> sqls = dataTables.GetDropFK();
            sqls.AddRange(dataTables.GetDropTable());

            foreach (string sql in sqls)
            {
                GSqlDataAccess.ExecuteNonQuery(dsName, sql, null);
            }

            //删除维度
            List<IDimInfo> dims = GetAllDim(theme);
            // Group tables are dropped before the dimensions they point to, and each distinct
            // dimension from GetAllDim is deleted once.
            foreach (IDimInfo dim in dims)
            {
                IBuildDim buildDim = new BuildDim(dsName);
                buildDim.Delete(dim);
            }
            return true;
        }
        /// <summary>
        /// 根据模型获取表结构
        /// </summary>
        /// <param name="theme"></param>
        /// <returns></returns>
        public List<IDataTableInfo> GetDataTable(IThemeInfo theme)
        {
            List<IDataTableInfo> dataTables = new List<IDataTableInfo>();
            IDataTableInfo table;

            foreach (IGroupInfo group in theme.Groups)
            {
                table = CreateGroup(theme.Namespace, group);

                _dwDataTableContainer.AddDataTable(table.FullName, table);
                dataTables.Add(table);
            }
            return dataTables;
        }
        /// <summary>
        /// 根据分组返回表
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public IDataTableInfo GetDataTable(IGroupInfo group, string themeNameSpace)
        {
            IDataTableInfo table = CreateGroup(themeNameSpace, group);
            _dwDataTableContainer.AddDataTable(table.FullName, table);
            return table;
        }

        /// <summary>
        /// 创建分组
        /// </summary>
        /// <param name="theme"></param>
        /// <returns></returns>
        private IDataTableInfo CreateGroup(string groupNamespace, IGroupInfo group)
        {
            IDataTableInfo dataTable = groupNamespace.CreateTable(group.DwTable);
            //维度引用列
            CreateDimRefs(group, dataTable);
            //需要生成第一个指标列
            CreateMeasures(group, dataTable);

            return dataTable;
        }

        /// <summary>
        /// 维度引用列
        /// </summary>
        /// <param name="group"></param>
        /// <param name="dataTable"></param>
        private void CreateDimRefs(IGroupInfo group, IDataTableInfo dataTable)
        {
            IBuildDim dim = new BuildDim(dsName);
            List<ILevelInfo> levelInfos = new List<ILevelInfo>();
            foreach (IDimRefInfo dimRef in group.Dims)
            {
                // The returned tables are discarded; the call is made so that the dimension's
                // tables get registered in the container for the lookup below.
                dim.GetDataTable(dimRef.DimInfo);
                levelInfos.AddRange(GetNoRefLevels(dimRef.DimInfo));
            }

            foreach (ILevelInfo levelInfo in levelInfos)
            {
                IDimInfo dimInfo = levelInfo.GetParent<IDimInfo>();


                // The lookup key is namespace plus "." plus DwTable, which must match the full
                // name the dimension builder registered the table under.
                IDataTableInfo sourceDataTable = _dwDataTableContainer.GetDataTable(dimInfo.Namespace + "." + levelInfo.DwTable);
                string dwKey = levelInfo.DwKey;

                // When the level key is not part of the primary key, as with entity levels whose
                // primary key is SYS_KEY, the reference targets SYS_KEY instead, while the group
                // column keeps the level's DwKey name.
                if (!sourceDataTable.PrimaryKey.Columns.ToList().Exists(m => m.ColumnName == levelInfo.DwKey))
                {
                    dwKey = "SYS_KEY";
                }

                IDataColumnInfo sourceColumn = sourceDataTable.Columns[dwKey];
                string targetColumn = levelInfo.DwKey;

                // The column copies the referenced column's type and length, and AddColumn's
                // return value is used as the final column name for the foreign key.
                targetColumn = dataTable.AddColumn(targetColumn, sourceColumn.DbType, sourceColumn.Length);

                dataTable.AddForeignKey(targetColumn, dwKey, sourceDataTable);
            }

            dataTable.AddLoadTimeColumn();
        }
        /// <summary>
        /// 创建指标列
        /// </summary>
        /// <param name="group"></param>
        /// <param name="dataTable"></param>
        private void CreateMeasures(IGroupInfo group, IDataTableInfo dataTable)
        {
            IDataColumnInfo column;
            foreach (IMeasureInfo measure in group.Measures)
            {
                column = new DataColumnInfo();
                column.Name = measure.DwField;
                // Numeric measures (decimal, double, float, integer) become Decimal columns of
                // length 15, and every other type becomes a String column of length 255.
                switch (measure.Property.DataType.BasicType)
                {
                    case BasicDataType.Decimal:
                    case BasicDataType.Double:
                    case BasicDataType.Float:
                    case BasicDataType.Integer:
                        column.DbType = DbType.Decimal;
                        break;
                    default:
                        column.DbType = DbType.String;
                        break;
                }
                column.Length = GetLen(column.DbType);
                column.IsNullable = true;
                column.Scale = GetScaleLen(measure.Format);

                dataTable.Columns.Add(column);
            }        
        }

        /// <summary>
        /// 获取维度中未被层次引用的级别及各层次的首个级别
        /// </summary>
        /// <param name="dim"></param>
        /// <returns></returns>
        private List<ILevelInfo> GetNoRefLevels(IDimInfo dim)
        {
            // Levels are removed from a deep copy so that the real dimension keeps all of its
            // levels.
            IDimInfo dimClone = dim.DeepClone<IDimInfo>();
            List<ILevelInfo> levels = new List<ILevelInfo>();

            // For each hierarchy this keeps its lowest-Index level, at most one per DwTable, and
            // removes from the copy every level whose table appears anywhere in that hierarchy.
            foreach (IHieInfo hieInfo in dim.HieInfos)
            {
                List<ILevelRefInfo> levelRefs = hieInfo.LevelRefs.ToList();
                ILevelRefInfo levelRef = levelRefs.OrderBy(m => m.Index).FirstOrDefault();
                if (levelRef != null && !levels.Contains(levelRef.LevelInfo))
                {
                    if (levels.Find(m => m.DwTable == levelRef.LevelInfo.DwTable) == null)
                    {
                        levels.Add(levelRef.LevelInfo);
                    }
                }

                foreach (ILevelRefInfo levelRefTemp in hieInfo.LevelRefs)
                {
                    List<ILevelInfo> removeLevels = dimClone.LevelInfos.ToList().FindAll(m => m.DwTable == levelRefTemp.LevelInfo.DwTable);
                    for (int i = removeLevels.Count - 1; i >= 0; i--)
                    {
                        dimClone.LevelInfos.Remove(removeLevels[i]);
                    }
                }
            }

            // The levels left belong to no hierarchy and are added unless the list already holds a
            // level with the same DwTable; for example, a hierarchy A→B plus a standalone level C
            // yields A and C.
            foreach (ILevelInfo levelInfo in dimClone.LevelInfos)
            {
                if (levels.Find(m => m.DwTable == levelInfo.DwTable) == null)
                {
                    levels.Add(levelInfo);
                }
            }
            return levels;
        }

        /// <summary>
        /// 获取字段精度范围
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private int GetScaleLen(string format)
        { 
            if(string.IsNullOrWhiteSpace(format))
                return 0;

            // The scale counts the '0' and '#' characters after the first '.', so "0.00#" gives 3
            // and "0.0%" gives 1, while a format without a dot gives 0.
            if (format.Contains('.'))
            {
                string len = format.Substring(format.IndexOf('.') + 1);
                int sum = 0;
                for (int i = 0; i < len.Length; ++i)
                {
                    if (len.Substring(i, 1) == "0" || len.Substring(i, 1) == "#")
                    {
                        ++sum;
                    }
                }

                return sum;
            }
            return 0;
        }

        /// <summary>
        /// 设置字段长度
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        private int GetLen(DbType dbType)
        {
            if (dbType == DbType.Decimal)
            {
                return 15;
            }
            else
                return 255;
        }
        /// <summary>
        /// 获取所有需要创建表的维度
        /// </summary>
        /// <param name="theme"></param>
        /// <returns></returns>
        public List<IDimInfo> GetAllDim(IThemeInfo theme)
        {
            List<IDimInfo> sumDims= new List<IDimInfo>();

            foreach (IGroupInfo group in theme.Groups)
            {
                foreach(IDimRefInfo dimRef in group.Dims)
                {
                    // Contains uses the dimension objects' equality, so a dimension object
                    // referenced by several groups is listed only once.
                    if(!sumDims.Contains(dimRef.DimInfo))
                    {
                        sumDims.Add(dimRef.DimInfo);
                    }
                }
            }
            return sumDims;
        }
    }
}
