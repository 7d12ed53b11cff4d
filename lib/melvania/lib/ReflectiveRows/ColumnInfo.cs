using System;
using System.Reflection;

namespace melvania.lib.ReflectiveRows
{
  /// <summary>
  /// Marks a public field as a column of a row read or written through SmartRow.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class ColumnAttribute : Attribute
  {
    public string id;
    public string column;
    public string description;
    public string comment;
    /// <summary>format for PrintValue, e.g. "0.00"</summary>
    public string format;
    /// <summary>DateTime.ParseExact format for SetArray</summary>
    public string parseFormat;
    private int m_number;
    /// <summary>position of the column in a row</summary>
    public int Number
    {
      get { return m_number; }
      set { m_number = value; }
    }
  }

  /// <summary>
  /// What SmartRow knows of one column: the attribute's values and the field they mark.
  /// </summary>
  public class ColumnInfo
  {
    public string id;
    public string column;
    public string description;
    public string comment;
    public int num;
    public string format;
    public string parseFormat;
    public FieldInfo fieldInfo;
  }
}
