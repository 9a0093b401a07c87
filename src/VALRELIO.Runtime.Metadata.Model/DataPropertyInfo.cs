/*
 * Defines the basic value types a property can have; a new DataPropertyInfo holds a DataTypeInfo
 * whose type defaults to String, value 0.
 */
namespace VALRELIO.Runtime.Metadata.Model
{
    /// <summary>
    /// 基本数据类型
    /// </summary>
    public enum BasicDataType
    {
        String,
        Integer,
        Decimal,
        Double,
        Float
    }

    /// <summary>
    /// 数据类型
    /// </summary>
    public class DataTypeInfo
    {
        public BasicDataType BasicType { get; set; }
    }

    /// <summary>
    /// 属性
    /// </summary>
    public class DataPropertyInfo
    {
        public DataTypeInfo DataType { get; set; } = new DataTypeInfo();
    }
}
