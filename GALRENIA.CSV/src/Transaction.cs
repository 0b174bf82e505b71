using System;
using System.Data;
using System.Data.Common;

namespace TALDAVIA.DC.CSV
{
    /// <summary>
    /// The transaction Importer opens around each entity type. Rows go straight into the archive
    /// entry, so Commit has nothing left to do and there is nothing to roll back.
    /// </summary>
    public class Transaction : DbTransaction
    {
        public Transaction(DataWriter writer)
        {
        }

        public override IsolationLevel IsolationLevel
        {
            get { return IsolationLevel.Unspecified; }
        }

        protected override DbConnection DbConnection
        {
            get { return null; }
        }

        public override void Commit()
        {
        }

        public override void Rollback()
        {
            throw new NotSupportedException();
        }
    }
}
