// Stands in for Microsoft SQL Server: what a statement returns (columns with SQL Server types,
// rows, row counts) and the errors it raises.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
  internal enum SqlType
  {
    Int,
    BigInt,
    SmallInt,
    TinyInt,
    Bit,
    Decimal,
    Float,
    Money,
    NVarChar,
    VarBinary,
    DateTime,
  }

  internal sealed class Column
  {
    public string Name;
    public SqlType Type;
    public byte Precision;
    public byte Scale;
    /// <summary>nvarchar(max)/varbinary(max): values go as partially length-prefixed data.</summary>
    public bool Max;
  }

  internal sealed class StatementResult
  {
    /// <summary>Null for a statement that returns no rows.</summary>
    public List<Column> Columns;
    public List<object[]> Rows;
    public int RecordsAffected = -1;
  }

  /// <summary>An error as SQL Server reports it: a number, a severity class and the message.</summary>
  internal sealed class SqlServerError : Exception
  {
    public SqlServerError(int number, byte severity, string message)
      : base(message)
    {
      Number = number;
      Severity = severity;
    }

    public int Number { get; private set; }

    public byte Severity { get; private set; }
  }
}
