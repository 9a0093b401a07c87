using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace VALRELIO.BI.DW
{
    /// <summary>
    /// BI维度建模业务实体数据源构建服务
    /// </summary>
    public interface IBuildDim
    {
        /// <summary>
        /// 创建BI维度建模实体数据源
        /// </summary>
        /// <param name="dim">BI维度</param>
        /// <returns>构建是否成功</returns>
        bool Create(IDimInfo dim);

        /// <summary>
        /// 删除BI维度建模实体数据源
        /// </summary>
        /// <param name="dim">BI维度</param>
        /// <returns>删除是否成功</returns>
        bool Delete(IDimInfo dim);

        /// <summary>
        /// 更新BI维度建模实体数据源
        /// </summary>
        /// <param name="dim">BI维度</param>
        /// <returns>更新是否成功</returns>
        bool Update(IDimInfo dim);

        /// <summary>
        /// 取得数据表集合
        /// </summary>
        /// <param name="dim">BI维度</param>
        /// <returns>数据表集合</returns>
        List<IDataTableInfo> GetDataTable(IDimInfo dim);
    }
}
