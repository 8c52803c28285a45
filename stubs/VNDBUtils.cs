// Stand-in for the product's VNDBUtils library: record fields and WHERE conditions, written in
// DataTable.Select's syntax for the census file. Only the members that RalmeVik calls.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VNDBUtils
{
  public class DtsField
  {
    public string Name { get; }

    public DtsField(string name)
    {
      Name = name;
    }
  }

  public class SQLStatementBuilder
  {
    List<string> _conditions = new List<string>();

    public void AddCondition_IsNotNull(DtsField field)
    {
      AddCondition_IsNotNull(field.Name);
    }

    public void AddCondition_IsNotNull(string name)
    {
      _conditions.Add("[" + name + "] IS NOT NULL");
    }

    public void AddLTCondition(string name, DateTime value)
    {
      _conditions.Add("[" + name + "] < #" + value.ToString(CultureInfo.InvariantCulture) + "#");
    }

    public string WhereCondition
    {
      get { return string.Join(" AND ", _conditions); }
    }
  }
}
