using System;
using System.Data;
using System.Data.Common;

namespace TALDAVIA.DC.FDB
{
    /// <summary>
    /// The transaction the importer opens around the rows of one entity type. The writer keeps its
    /// own SQLite transaction per entity type (opened at StartOfEntity, committed at EndOfEntity),
    /// so Commit has nothing left to do and there is nothing to roll back.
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
