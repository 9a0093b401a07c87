/*
 * Models a table's structure: its names, an ordered set of columns looked up by name without
 * regard to case, a primary key, and foreign keys pointing at other table objects. FullName
 * prefixes the namespace and serves as a lookup key, while DbTableName is the bare name written
 * into SQL. Columns and keys are created with the table and filled in afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VALRELIO.Runtime.Metadata.Model.Table
{
    /// <summary>
    /// 数据表结构
    /// </summary>
    public interface IDataTableInfo
    {
        string Name { get; }
        /// <summary>
        /// 数据库中的表名
        /// </summary>
        string DbTableName { get; }
        /// <summary>
        /// 命名空间.表名
        /// </summary>
        string FullName { get; }
        DataColumnCollection Columns { get; }
        PrimaryKeyInfo PrimaryKey { get; }
        List<ForeignKeyInfo> ForeignKeys { get; }
    }

    /// <summary>
    /// 数据表结构
    /// </summary>
    public class DataTableInfo : IDataTableInfo
    {
        private string nameSpace;

        public DataTableInfo(string nameSpace, string name)
        {
            this.nameSpace = nameSpace;
            Name = name;
        }

        public string Name { get; }
        /// <summary>
        /// Equals Name, so namespace Sales and name FACT_ORDER give FACT_ORDER here but
        /// Sales.FACT_ORDER as FullName.
        /// </summary>
        public string DbTableName
        {
            get { return Name; }
        }
        public string FullName
        {
            // A null namespace concatenates as empty, giving .FACT_ORDER.
            get { return nameSpace + "." + Name; }
        }
        public DataColumnCollection Columns { get; } = new DataColumnCollection();
        public PrimaryKeyInfo PrimaryKey { get; } = new PrimaryKeyInfo();
        public List<ForeignKeyInfo> ForeignKeys { get; } = new List<ForeignKeyInfo>();
    }

    /// <summary>
    /// 字段集合，按字段名（不区分大小写，同数据库）存取，保持加入顺序
    /// </summary>
    public class DataColumnCollection : KeyedCollection<string, IDataColumnInfo>
    {
        /// <summary>
        /// OrdinalIgnoreCase means ID and id count as one column, and adding the second throws
        /// ArgumentException; GSqlHelper.AddColumn renames instead.
        /// </summary>
        public DataColumnCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public bool ContainsKey(string name)
        {
            return Contains(name);
        }

        /// <summary>
        /// The key is read when an item is added, so renaming a column through its Name setter
        /// afterwards does not move it under the new key.
        /// </summary>
        protected override string GetKeyForItem(IDataColumnInfo item)
        {
            return item.Name;
        }
    }

    /// <summary>
    /// 字段
    /// </summary>
    public interface IDataColumnInfo
    {
        string Name { get; set; }
        DbType DbType { get; set; }
        int Length { get; set; }
        int Scale { get; set; }
        bool IsNullable { get; set; }
    }

    /// <summary>
    /// 字段
    /// </summary>
    public class DataColumnInfo : IDataColumnInfo
    {
        public string Name { get; set; }
        public DbType DbType { get; set; }
        public int Length { get; set; }
        public int Scale { get; set; }
        public bool IsNullable { get; set; }
    }

    /// <summary>
    /// 主键
    /// </summary>
    public class PrimaryKeyInfo
    {
        /// <summary>
        /// This order is the order of columns in the PRIMARY KEY clause, and duplicates are not
        /// checked.
        /// </summary>
        public List<KeyColumnInfo> Columns { get; } = new List<KeyColumnInfo>();
    }

    /// <summary>
    /// 键字段
    /// </summary>
    public class KeyColumnInfo
    {
        public string ColumnName { get; set; }
    }

    /// <summary>
    /// 外键：本表字段引用主表字段
    /// </summary>
    public class ForeignKeyInfo : KeyColumnInfo
    {
        public string MasterColumnName { get; set; }
        public IDataTableInfo MasterTable { get; set; }
        /// <summary>
        /// 主表全名
        /// </summary>
        public string MasterTableName
        {
            // Reads MasterTable, so it throws NullReferenceException while MasterTable is unset.
            get { return MasterTable.FullName; }
        }
    }
}
