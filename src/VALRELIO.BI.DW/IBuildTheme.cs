using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace VALRELIO.BI.DW
{
    /// <summary>
    /// BI主题域业务实体数据源构建服务
    /// </summary>
    public interface IBuildTheme
    {
        /// <summary>
        /// 创建BI主题域业务实体数据源
        /// </summary>
        /// <param name="theme">BI主题域</param>
        /// <returns>构建是否成功</returns>
        bool Create(IThemeInfo theme);

        /// <summary>
        /// 更新BI主题域业务实体数据源
        /// </summary>
        /// <param name="theme">BI主题域</param>
        /// <returns>更新是否成功</returns>
        bool Update(IThemeInfo theme);

        /// <summary>
        /// 删除BI主题域业务实体数据源
        /// </summary>
        /// <param name="theme">BI主题域</param>
        /// <returns>删除是否成功</returns>
        bool Delete(IThemeInfo theme);

        /// <summary>
        /// 取得数据表集合
        /// </summary>
        /// <param name="theme">BI主题域</param>
        /// <returns>数据表集合</returns>
        List<IDataTableInfo> GetDataTable(IThemeInfo theme);
    }
}
