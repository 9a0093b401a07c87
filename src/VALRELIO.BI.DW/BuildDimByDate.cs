/*
 * Builds table definitions for a date dimension: one table per level, except that levels whose
 * DwTable matches an existing table's Name reuse that table, followed by foreign keys between
 * consecutive levels of each hierarchy. GetDataTable runs CreateLevelColumn before CreateHieColumn
 * because the second step looks up the tables the first one built. A shared table gains each
 * level's columns, and its primary key comes from the first level that created it. Every table is
 * also registered in the shared container; the private Create*LevelTable and Add*BasedLevel
 * helpers add Reg_Key and base-level id columns only to a newly created table.
 */
using VALRELIO.BI.Common;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Runtime.DataService;
using System.Collections.Generic;
using System.Linq;
using System;

namespace VALRELIO.BI.DW
{
    public class BuildDimByDate : AbstractBuildDim
    {
       /// <summary>
       /// Same value as TABLE_DAY; together with DATALEVEL_TABLE_KEYNAME it marks the day table
       /// whose Day_Id key column is added only once.
       /// </summary>
       const string DATALEVEL_TABLE_NAME = "D_Date_Day";

       const string DATALEVEL_TABLE_KEYNAME = "Day_Id";

       /// <summary>
       /// Column names for the registration columns; among them Day_Id, Month_Id, Quarter_Id and
       /// Week_Id are the ones the Add*BasedLevel helpers add.
       /// </summary>
       const string REGISTERLEVEL_PK_DAYOFWEEK = "Day_Week_Id";

       const string REGISTERLEVEL_DESC_DAYOFWEEK = "Day_Of_Week";

       const string REGISTERLEVEL_DAYBASEDID = "Day_Id";

       const string REGISTERLEVEL_DAYBASEDDESC = "Day_Desc";

       const string REGISTERLEVEL_DAYBASEDDATDATE = "Day_Date";

       const string REGISTERLEVEL_MONTHASEDID = "Month_Id";

       const string REGISTERLEVEL_MONTHASEDDESC = "Month_Desc";

       const string REGISTERLEVEL_QUARTERBASEDID = "Quarter_Id";

       const string REGISTERLEVEL_QUARTERBASEDDESC = "Quarter_Desc";

       const string REGISTERLEVEL_WEEKBASEDID = "Week_Id";

       const string REGISTERLEVEL_WEEKBASEDDESC = "Week_Desc";

       const string REGISTERLEVEL_MONTHYEAREID = "Month_Year_Id";

       const string REGISTERLEVEL_MONTHYEAREDESC = "Month_Year_Desc";

       const string REGISTERLEVEL_MONTHQUARTERID = "Month_Quarter_Id";

       const string REGISTERLEVEL_MONTHQUARTERDESC = "Month_Of_Quarter";

       const string REGISTERLEVEL_DAYMONTHID = "Day_Month_Id";

       const string REGISTERLEVEL_DAYMONTHDESC = "Day_Of_Month";

       const string REGISTERLEVEL_DAYYEARID = "Day_Year_Id";

       const string REGISTERLEVEL_DAYYEARDESC = "Day_Of_Year";

       const string REGISTERLEVEL_QUARTERYEARID = "Quarter_Year_Id";

       const string REGISTERLEVEL_QUARTERYEARDESC = "Quarter_Of_Year";

       const string REGISTERLEVEL_WEEKYEARID = "Week_Year_Id";

       const string REGISTERLEVEL_WEEKYEARDESC = "Week_Of_Year";

        /// <summary>
        ///年
        /// </summary>
        private const string TABLE_YEARE = "D_Date_Year";

        /// <summary>
        ///季
        /// </summary>
        private const string TABLE_QUARTER = "D_Date_Quarter";

        /// <summary>
        ///月
        /// </summary>
        private const string TABLE_MONTH = "D_Date_Month";

        /// <summary>
        ///日
        /// </summary>
        private const string TABLE_DAY = "D_Date_Day";

        /// <summary>
        ///周
        /// </summary>
        private const string TABLE_WEEK = "D_Date_Week";

        /// <summary>
        /// 日期维度表的级别与表之间的关联关系表名
        /// </summary>
        const string REGISTERLEVEL_LEVELKEY = "Reg_Key";


        public BuildDimByDate(string dsName) : base(dsName)
        { 
        }

        /// <summary>
        /// Level tables must already be in dataTables when CreateHieColumn looks them up to attach
        /// foreign keys.
        /// </summary>
        public override List<IDataTableInfo> GetDataTable(IDimInfo dim)
        {
            List<IDataTableInfo> dataTables = new List<IDataTableInfo>();
            CreateLevelColumn(dim, dataTables);
            CreateHieColumn(dim, dataTables);
            return dataTables;
        }
        private void CreateLevelColumn(IDimInfo dim, List<IDataTableInfo> dataTables)
        {
            foreach (ILevelInfo levelInfo in dim.LevelInfos)
            {
                // Reuses a table built for an earlier level with the same DwTable, so two levels
                // on D_Date_Month yield one table holding both levels' columns.
                IDataTableInfo table = dataTables.Find(m => m.Name == levelInfo.DwTable);
                table = CreateLevelTable(dim, levelInfo as IDateLevelInfo, table);
                // Only a newly created table is appended; a reused one is already in the list.
                if (dataTables.Find(m => m.Name == levelInfo.DwTable) == null)
                    dataTables.Add(table);
                // Runs for every level, so a shared table is added again under the same FullName
                // each time it grows.
                dwDataTableContainer.AddDataTable(table.FullName, table);
            }
        }
        /// <summary>
        /// 创建级别维度表
        /// </summary>
        /// <param name="dim"></param>
        /// <param name="level"></param>
        /// <param name="dataTable"></param>
        private IDataTableInfo CreateLevelTable(IDimInfo dim, IDateLevelInfo level, IDataTableInfo dataTable)
        {
            // isExist tells CreateCommonColumn whether an earlier level already created the table
            // and set its primary key.
            bool isExist = true;
            if (dataTable == null)
            { 
                isExist = false;
                dataTable = GSqlHelper.CreateTable(dim.Namespace, level.DwTable);
            }
            CreateCommonColumn(dim, level, ref dataTable, isExist);
            return dataTable;

        }

        private void CreateCommonColumn(IDimInfo dim, IDateLevelInfo level, ref IDataTableInfo dataTable, bool exist)
        {
            DbType dbType;
            ///日期维度中DAy的键为自增ID无需创建，其它级别需要
            if (dataTable.Name != DATALEVEL_TABLE_NAME || level.DwKey != DATALEVEL_TABLE_KEYNAME
                || !dataTable.Columns.ContainsKey(DATALEVEL_TABLE_KEYNAME))
            {
                // The key column is skipped only when all three hold: the table is D_Date_Day, the
                // key is Day_Id, and Day_Id is already present; so the first Day_Id level adds it
                // and later ones on that table do not. For date dimensions GetSourceDbType makes
                // the key Int32.
                dbType = GetSourceDbType(dim.DimType, level, level.DwKey);
                GSqlHelper.AddColumn(dataTable, level.DwKey, dbType);

            }

            ///创建属性字段
            dbType = GetSourceDbType(dim.DimType, level, level.DwValue);
            // For a date dimension the value column is String unless DwValue equals DwKey.
            GSqlHelper.AddColumn(dataTable, level.DwValue, dbType);
            ///创建主键
            /// 出现对象重复创建错误 优化条件
            if (!exist)
                GSqlHelper.AddPrimaryKey(dataTable, level.DwKey);
        }
        /// <summary>
        /// 创建层次关系维度表
        /// </summary>
        /// <param name="dim"></param>
        /// <param name="dataTables"></param>
        private void CreateHieColumn(IDimInfo dim, List<IDataTableInfo> dataTables)
        {
            // For each hierarchy, refs are ordered by Index and each ref with a ForeignKey is
            // linked to the table of the ref after it. Example: sorted Day (ForeignKey
            // "Month_Id"), Month (ForeignKey "Year_Id"), Year (none) give a Day→Month key and a
            // Month→Year key, while Year is skipped.
            IDataTableInfo table, tableRef;
            foreach (IHieInfo hieInfo in dim.HieInfos)
            {
                // Copied into a new list so that sorting leaves the hierarchy's own LevelRefs
                // order untouched.
                List<ILevelRefInfo> levelRefs = hieInfo.LevelRefs.ToList();
                levelRefs.Sort(new LevelRefInfoCompare());
                for (int i = 0; i < levelRefs.Count; i++)
                {
                    ILevelRefInfo levelRefInfo = levelRefs[i];
                    if (string.IsNullOrEmpty(levelRefInfo.ForeignKey))
                        continue;
                    // Tables are matched by DbTableName here, while CreateLevelColumn matched them
                    // by Name.
                    table = dataTables.Find(m => m.DbTableName == levelRefInfo.LevelInfo.DwTable);
                    tableRef = dataTables.Find(m => m.DbTableName == levelRefs[i + 1].LevelInfo.DwTable);
                    // ForeignKey is passed for both column-name arguments, with the next level's
                    // table as the referenced table.
                    GSqlHelper.AddForeignKey(table, levelRefInfo.ForeignKey, levelRefInfo.ForeignKey, tableRef);
                }
            }
        }

        /// <summary>
        /// Date tables get no extra index statements.
        /// </summary>
        public override List<string> GetIndex(IDimInfo dim)
        {
            List<string> createList = new List<string>();
            return createList;
        }

        /// <summary>
        /// 月/季
        /// </summary>
        /// <param name="dim"></param>
        /// <param name="level"></param>
        /// <param name="dataTable"></param>
        /// <param name="exist"></param>
        private void CreateMonthOfQuarterLevelTable(IDimInfo dim, IDateLevelInfo level, ref IDataTableInfo dataTable, bool exist)
        {
            // Only a newly created table gets Reg_Key and Month_Id; an existing one is left
            // unchanged, and dim and level are not read.
            if (!exist)
            {
                GSqlHelper.AddColumn(dataTable, REGISTERLEVEL_LEVELKEY, DbType.Int32);
                AddMonthBasedLevel(dataTable);
            }
        }
        /// <summary>
        /// 创建日期年级别存储表
        /// </summary>
        /// <param name="dim"></param>
        /// <param name="level"></param>
        /// <param name="dataTable"></param>
        /// <param name="exist"></param>
        private void CreateDateOfYearLevelTable(IDimInfo dim, IDateLevelInfo level, ref IDataTableInfo dataTable, bool exist)
        {
            // A new table gets Reg_Key plus Day_Id, both Int32.
            if (!exist)
            {
                GSqlHelper.AddColumn(dataTable, REGISTERLEVEL_LEVELKEY, DbType.Int32);
                AddDateBasedLevel(dataTable);
            }
        }

        /// <summary>
        /// 创建日期月基本级别存储表
        /// </summary>
        /// <param name="dim"></param>
        /// <param name="level"></param>
        /// <param name="dataTable"></param>
        /// <param name="exist"></param>
        private void CreateDateOfMonthLevelTable(IDimInfo dim, IDateLevelInfo level, ref IDataTableInfo dataTable, bool exist)
        {
            // Same columns as CreateDateOfYearLevelTable: Reg_Key and Day_Id, only on a new table.
            if (!exist)
            {
                GSqlHelper.AddColumn(dataTable, REGISTERLEVEL_LEVELKEY, DbType.Int32);
                AddDateBasedLevel(dataTable);
            }
        }
        /// <summary>
        /// 日期/星期
        /// </summary>
        /// <param name="dim"></param>
        /// <param name="level"></param>
        /// <param name="dataTable"></param>
        /// <param name="exist"></param>
        private void CreateDayOfWeekLevelTable(IDimInfo dim, IDateLevelInfo level, ref IDataTableInfo dataTable, bool exist)
        {
            // Reg_Key plus Day_Id on a new table, as for the other day-based levels.
            if (!exist)
            {
                GSqlHelper.AddColumn(dataTable, REGISTERLEVEL_LEVELKEY, DbType.Int32);
                AddDateBasedLevel(dataTable);
            }

        }

        private void CreateNonTypeLevelTable(IDateLevelInfo level, ref IDataTableInfo dataTable, bool exist)
        {
        }

        /// <summary>
        /// 年级/月级/
        /// </summary>
        /// <param name="dim"></param>
        /// <param name="level"></param>
        /// <param name="dataTable"></param>
        /// <param name="exist"></param>
        private void CreateMonthOfYearLevelTable(IDimInfo dim, IDateLevelInfo level, ref IDataTableInfo dataTable, bool exist)
        {
            // Reg_Key plus Month_Id on a new table, as in CreateMonthOfQuarterLevelTable.
            if (!exist)
            {
                GSqlHelper.AddColumn(dataTable, REGISTERLEVEL_LEVELKEY, DbType.Int32);
                AddMonthBasedLevel(dataTable);

            }
        }
        /// <summary>
        /// 年级/季度级
        /// </summary>
        /// <param name="dim"></param>
        /// <param name="level"></param>
        /// <param name="dataTable"></param>
        private void CreateQuarterOfYearLevelTable(IDimInfo dim, IDateLevelInfo level, ref IDataTableInfo dataTable, bool exist)
        {
            // Reg_Key plus Quarter_Id on a new table.
            if (!exist)
            {
                GSqlHelper.AddColumn(dataTable, REGISTERLEVEL_LEVELKEY, DbType.Int32);
                AddQuarterBasedLevel(dataTable);

            }
        }

        /// <summary>
        /// 年级/周级
        /// </summary>
        /// <param name="dim"></param>
        /// <param name="level"></param>
        /// <param name="dataTable"></param>
        private void CreateWeekOfYearLevelTable(IDimInfo dim, IDateLevelInfo level, ref IDataTableInfo dataTable, bool exist)
        {
            // Reg_Key plus Week_Id on a new table.
            if (!exist)
            {
                GSqlHelper.AddColumn(dataTable, REGISTERLEVEL_LEVELKEY, DbType.Int32);
                AddWeekBasedLevel(dataTable);
            }
        }
        private void CrateForeignKey(IDataTableInfo dataTable, IDimInfo dim, string masterTableName)
        {
            // Does nothing when the table or the dimension is null or the master table name is
            // blank.
            if (dataTable == null || dim == null || string.IsNullOrWhiteSpace(masterTableName))
            {
                return;
            }

            // Looks the master table up as "{Namespace}.{name}", e.g. namespace Sales and
            // D_Date_Month give Sales.D_Date_Month.
            IDataTableInfo masterDataTable = dwDataTableContainer.GetDataTable(string.Format("{0}.{1}", dim.Namespace, masterTableName));
            // Without primary-key columns there is nothing to reference, so no key is added.
            if (masterDataTable.PrimaryKey == null || masterDataTable.PrimaryKey.Columns.Count == 0)
            {
                return;
            }

            // Only the first primary-key column is used, under the same name on both sides.
            GSqlHelper.AddForeignKey(dataTable, masterDataTable.PrimaryKey.Columns[0].ColumnName, masterDataTable.PrimaryKey.Columns[0].ColumnName, masterDataTable);
        }
        /// <summary>
        /// Each Add*BasedLevel helper adds one Int32 base-level id column named by its
        /// REGISTERLEVEL constant.
        /// </summary>
        private void AddWeekBasedLevel(IDataTableInfo dataTable)
        {
            GSqlHelper.AddColumn(dataTable, REGISTERLEVEL_WEEKBASEDID, DbType.Int32);
        }
        private void AddQuarterBasedLevel(IDataTableInfo dataTable)
        {
            GSqlHelper.AddColumn(dataTable, REGISTERLEVEL_QUARTERBASEDID, DbType.Int32);
        }
        private void AddDateBasedLevel(IDataTableInfo dataTable)
        {
            GSqlHelper.AddColumn(dataTable, REGISTERLEVEL_DAYBASEDID, DbType.Int32);
        }
        private void AddMonthBasedLevel(IDataTableInfo dataTable)
        {
            GSqlHelper.AddColumn(dataTable, REGISTERLEVEL_MONTHASEDID, DbType.Int32);
        }


    }
}
