/*
 * Builds the warehouse table definitions for a dimension whose levels come from entities. Each
 * level adds its key and value columns to the table named by its DwTable, and that table is
 * created only the first time the name is seen, so levels sharing a DwTable become columns of one
 * table. Once every level table exists, each hierarchy's sorted level references link each level's
 * table to the next one through a foreign key on SYS_KEY. Every table built is also registered
 * under its full name in the shared dwDataTableContainer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Metadata;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.BI.Common;

namespace VALRELIO.BI.DW
{
    /// <summary>
    /// 维度实体表创建类
    /// </summary>
    public class BuildDimByEntity: AbstractBuildDim
    {
        public BuildDimByEntity(string dsName)
            : base(dsName)
        {

        }
        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="dim"></param>
        /// <returns></returns>
        public override List<IDataTableInfo> GetDataTable(IDimInfo dim)
        {
            List<IDataTableInfo> dataTables = new List<IDataTableInfo>();

            // Levels must be processed before hierarchies, because CreateHieColumn only looks up
            // tables already in dataTables and adds its foreign keys to them.
            CreateLevelColumn(dim, dataTables);

            CreateHieColumn(dim, dataTables);

            return dataTables;
        }
        /// <summary>
        /// 创建level列
        /// </summary>
        /// <param name="dim"></param>
        /// <param name="dataTables"></param>
        private void CreateLevelColumn(IDimInfo dim, List<IDataTableInfo> dataTables)
        {
            foreach (ILevelInfo levelInfo in dim.LevelInfos)
            {
                // Null when no earlier level used this DwTable; CreateLevelTable then creates the
                // table, otherwise it adds this level's columns to the existing one.
                IDataTableInfo dataTable = dataTables.Find(m => m.Name == levelInfo.DwTable);

                dataTable = CreateLevelTable(dim, levelInfo, dataTable);

                // The table goes into the list only once per DwTable name, so two levels sharing a
                // table yield a single entry.
                if (dataTables.Find(m => m.Name == levelInfo.DwTable) == null)
                {
                    dataTables.Add(dataTable);
                }

                dwDataTableContainer.AddDataTable(dataTable.FullName, dataTable);
            }
        }
        /// <summary>
        /// 创建Hie列
        /// </summary>
        /// <param name="dim"></param>
        /// <param name="dataTables"></param>
        private void CreateHieColumn(IDimInfo dim, List<IDataTableInfo> dataTables)
        {
            foreach (IHieInfo hieInfo in dim.HieInfos)
            {
                List<ILevelRefInfo> levelRefs = hieInfo.LevelRefs.ToList();
                // After sorting, each reference is linked to the one that follows it, so the loop
                // stops one short of the end because the last level has no successor; for example,
                // three references give links 0→1 and 1→2.
                levelRefs.Sort(new LevelRefInfoCompare());
                for (int i = 0; i < levelRefs.Count - 1; i++)
                {
                    IDataTableInfo dataTableMaster = null;
                    ILevelRefInfo levelRefInfo = levelRefs[i];

                    //创建外键
                    //创建外键之前要检查，该表的外键是否存在，如果存在，就不创建。
                    //检查的时候，检查下一个表是否相等
                    if (!string.IsNullOrEmpty(levelRefInfo.ForeignKey))
                    {
                        // The child is the current level's table and the master is the next
                        // level's table; the reference's ForeignKey column points at the master's
                        // SYS_KEY.
                        IDataTableInfo dataTable = dataTables.Find(m => m.DbTableName == levelRefs[i].LevelInfo.DwTable);
                        dataTableMaster = dataTables.Find(m => m.DbTableName == levelRefs[i + 1].LevelInfo.DwTable);

                        // The key is skipped when this table already has one to the same master,
                        // so a level pair that appears in several hierarchies is linked only once.
                        if (dataTable.ForeignKeys.ToList().Exists(m => m.MasterTableName == dataTableMaster.FullName) == false)
                        {
                            dataTable.AddForeignKey(levelRefInfo.ForeignKey, "SYS_KEY", dataTableMaster);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 根据LevelInfo创建表
        /// </summary>
        /// <param name="dim"></param>
        /// <param name="level"></param>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        private IDataTableInfo CreateLevelTable(IDimInfo dim, ILevelInfo level, IDataTableInfo dataTable)
        {
            // The level is read as an entity level so that its SourceKey and SourceValue can give
            // the column types through GetSourceDbType.
            IEntityLevelInfo entityLevel = level as IEntityLevelInfo;

            bool isExist = true; //表已存在标志
            if (dataTable == null)
            {
                isExist = false;
                dataTable = dim.Namespace.CreateTable(level.DwTable);
            }
            DbType dbType = GetSourceDbType(dim.DimType, level, entityLevel.SourceKey);
            dataTable.AddColumn(level.DwKey, dbType);

            dbType = GetSourceDbType(dim.DimType, level, entityLevel.SourceValue);
            dataTable.AddColumn(level.DwValue, dbType);

            // System columns, SYS_KEY and the primary key are added only to a newly created table,
            // so a table shared by several levels gets them once, with SYS_KEY built from the
            // first level's DwKey.
            if (!isExist)
            {
                dataTable.AddSystemColumn();
                dataTable.AddSysKey(level.DwKey);
                dataTable.AddPrimaryKey("SYS_KEY");
            }
            return dataTable;
        }

        /// <summary>
        /// 获取索引 暂时是最低级的key
        /// </summary>
        /// <param name="dim">维度类</param>
        /// <returns></returns>
        public override List<string> GetIndex(IDimInfo dim)
        {
            List<string> indexs = new List<string>();
            // Only the level returned by MinLevel is indexed, on its DwKey plus SYS_TIMESTAMP; the
            // table name fills both of IdxStr's first two placeholders.
            ILevelInfo level = dim.MinLevel();
            string crt_Index = string.Format(IdxStr, level.DwTable, level.DwTable, level.DwKey + ",SYS_TIMESTAMP");
            indexs.Add(crt_Index);
            return indexs;
        }
    }
}
