/*
 * Front-end builder that picks a type-specific IBuildDim from the dimension's DimType and forwards
 * each Create, Update, Delete and GetDataTable call to it, passing along its connection name. A
 * fresh builder is made on every call and nothing is cached between calls. Date dimensions are
 * skipped by Create and Delete but still served by Update and GetDataTable. LevelRefInfoCompare
 * supplies the ascending-Index order the date builder uses for hierarchy levels.
 */
using System;
using System.Collections.Generic;
using VALRELIO.BI.Common;
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace VALRELIO.BI.DW
{
    public class LevelRefInfoCompare : IComparer<ILevelRefInfo>
    {
        #region IComparer<ILevelRefInfo> Members
        public int Compare(ILevelRefInfo x, ILevelRefInfo y)
        {
            // Ascending by Index: x.Index 1 and y.Index 3 give -2, so x sorts first.
            return x.Index - y.Index;
        }
        #endregion
    }

    public class BuildDim : IBuildDim
    {
        /// <summary>
        /// 数据库连接名称
        /// </summary>
        private string dsName;
        public BuildDim(string dsName)
        {
            this.dsName = dsName;
        }
        #region IBuildDim 成员

        public bool Create(IDimInfo dim)
        {
            IBuildDim buildDim = GetBuildDim(dim);
            /// 时间维度为定制维度，无需作整体维度的创建操作。
            if (dim.DimType == DimType.DateDim)
                return true;
            // Non-date dimensions are built by whichever builder their DimType selected.
            buildDim.Create(dim);
            return true;
        }
        public bool Update(IDimInfo dim)
        {
            // Date dimensions are not special-cased here, unlike in Create and Delete.
            IBuildDim buildDim = GetBuildDim(dim);
            buildDim.Update(dim);
            return true;
        }
        public bool Delete(IDimInfo dim)
        {
            // Date dimensions are skipped on delete, matching Create, so their tables are left in
            // place.
            if (dim.DimType == DimType.DateDim)
                return true ;
            IBuildDim buildDim = GetBuildDim(dim);
            buildDim.Delete(dim);
            return true;
        }


        /// <summary>
        /// Forwards for every type, including date dimensions, so callers get table definitions
        /// even for dimensions Create skipped.
        /// </summary>
        public List<IDataTableInfo> GetDataTable(IDimInfo dim)
        {
            IBuildDim buildDim = GetBuildDim(dim);
            return buildDim.GetDataTable(dim);
        }
        #endregion

        /// <summary>
        /// 获得维度构建器
        /// </summary>
        /// <param name="dim"></param>
        /// <returns></returns>
        private IBuildDim GetBuildDim(IDimInfo dim)
        {
            // Five DimType values map to builders; any other value leaves buildDim null.
            IBuildDim buildDim = null;
            if (dim.DimType == DimType.DateDim)
            {
                buildDim = new BuildDimByDate(dsName);
            }
            else if (dim.DimType == DimType.EnumDim)
            {
                buildDim = new BuildDimByEnum(dsName);
            }
            else if (dim.DimType == DimType.DataDictDim)
            {
                buildDim = new BuildDimByDataDict(dsName);
            }
            else if (dim.DimType == DimType.DataSourceEntityDim)
            {
                buildDim = new BuildDimByEntity(dsName);
            }
            else if (dim.DimType == DimType.DataSourcePaternityDim)
            {
                buildDim = new BuildDimByPaternity(dsName);
            }
            return buildDim;
        }

    }
}
