using System.Data;
using System.Data.Common;

namespace TALDAVIA.DC.FDB
{
    /// <summary>
    /// The transaction the importer opens around the rows of one entity type. The writer keeps its
    /// own SQLite transaction per entity type (opened at StartOfEntity, committed at EndOfEntity),
    /// so this one only marks the outcome and touches no data.
    /// </summary>
    public class Transaction : DbTransaction
    {
        private readonly DataWriter _writer;

        public Transaction(DataWriter writer)
        {
            _writer = writer;
        }

        public bool Committed { get; private set; }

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
            Committed = true;
        }

        public override void Rollback()
        {
            Committed = false;
        }
    }
}
