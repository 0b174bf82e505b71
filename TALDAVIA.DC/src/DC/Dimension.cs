using System;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Holds an identifier, table name, type and record ID as plain strings with no checks.
    /// </summary>
    public class Dimension : IDimension
    {
        public string ID { get; set; }
        public string TableName { get; set; }
        public string Type { get; set; }
        public string RecId { get; set; }
    }
}
