// Stands in for ERPConnect.Utils.ReadTable of the commercial ERPConnect library (SAP RFC for .NET),
// which no registry serves: a read of one SAP table through the function module RFC_READ_TABLE.
// Only its members: no connection opens past the stand-in's licence check, so no read ever runs.
using System.Collections.Generic;
using System.Data;

namespace ERPConnect.Utils
{
    public delegate void IncomingPackageHandler(ReadTable sender, DataTable package);

    public class ReadTableField
    {
        public ReadTableField(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; private set; }
    }

    public class ReadTable
    {
        private readonly List<ReadTableField> _fields = new List<ReadTableField>();

        public ReadTable(R3Connection connection)
        {
            WhereClause = string.Empty;
            Result = new DataTable();
        }

        public event IncomingPackageHandler IncomingPackage;

        public string TableName { get; set; }
        public string WhereClause { get; set; }
        public int RowCount { get; set; }
        public int RowSkip { get; set; }
        public int PackageSize { get; set; }
        public bool RaiseIncomingPackageEvent { get; set; }
        public DataTable Result { get; private set; }

        public List<ReadTableField> Fields
        {
            get { return _fields; }
        }

        public void AddField(string fieldName)
        {
            _fields.Add(new ReadTableField(fieldName));
        }

        /// <summary>Appends one line to the where clause.</summary>
        public void AddCriteria(string criteria)
        {
            WhereClause = WhereClause.Length == 0 ? criteria : WhereClause + " " + criteria;
        }

        /// <summary>Runs RFC_READ_TABLE; no connection opens past the licence check, so it never runs.</summary>
        public void Run()
        {
            throw new ERPException("The connection is not open.");
        }
    }
}
