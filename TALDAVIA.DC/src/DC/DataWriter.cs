using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Implements abstract data writer.
    /// </summary>
    public abstract class DataWriter : IDisposable
    {
        /// <summary>
        /// Defines the state of the writer.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Passed with each Write call. Each writer decides what it does in each state.
            /// </summary>
            Open,
            Write,
            Close,

            Create = Open,
            Append = Write,
            StartOfEntity = Open,
            Entity = Write,
            EndOfEntity = Close
        }

        #region Protected Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="DataWriter" /> class from being created.
        /// </summary>
        protected DataWriter()
        {
        }

        #endregion Protected Constructors

        #region Public Properties

        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <value>The file extension.</value>
        public abstract string FileExtension { get; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public abstract string Message { get; }

        /// <summary>
        /// Gets the file count.
        /// </summary>
        /// <value>The file count.</value>
        public long FileCount { get; set; }

        /// <summary>
        /// Gets the line count.
        /// </summary>
        /// <value>The line count.</value>
        public long LineCount { get; set; }

        /// <summary>
        /// Gets or sets the selection.
        /// </summary>
        /// <value>The selection.</value>
        public ISelection Selection { get; set; }

        public virtual IEnumerable<IParameter> Parameters
        {
            get
            {
                // The base writer has no parameters.
                yield break;
            }
        }


        #endregion Public Properties

        #region Public Methods

        public abstract DbTransaction BeginTransaction();

        public abstract void Create(IList<IParameter> parameters);

        public virtual void Close()
        {
            // Closing disposes the writer, so Selection is null afterwards.
            Dispose();
        }

        public abstract void Open(string connectionString);

        public abstract void Write(AccountPayable accountPayable, State state);

        public abstract void Write(AccountReceivable accountReceivable, State state);

        public abstract void Write(Creditor creditors, State state);

        public abstract void Write(CreditorEntry creditorEntry, State state);

        public abstract void Write(Debtor debtors, State state);

        public abstract void Write(DebtorEntry debtorEntry, State state);

        public abstract void Write(LedgerAccount LedgerAccount, State state);

        public abstract void Write(JournalEntry journalEntry, State state);

        public abstract void Write(Journal journal, State state);

        public abstract void Write(JournalEntryDimension journalEntryDimension, State state);

        public abstract void Write(TaxCode taxCode, State state);

        public abstract void Write(User user, State state);

        public abstract void Write(UserGroup userGroup, State state);

        public abstract void Write(Period period, State state);

        public abstract void WriteStream(Stream inputStream, string outputFileName);

        public void WriteStream(string inputFileName, string outputFileName)
        {
            // The input is opened read-only with FileShare.Read so others can still read it. It is
            // disposed as soon as the abstract overload returns, so that overload must not keep
            // the stream.
            using (var bufferedStream = new BufferedStream(new FileStream(inputFileName, FileMode.Open, FileAccess.Read, FileShare.Read), 4096))
            {
                WriteStream(bufferedStream, outputFileName);
            }
        }

        #endregion Public Methods

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This class has no finalizer. The call matters only if a subclass adds one.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Selection is cleared whatever the value of disposing. Overrides should call the
            // base.
            Selection = null;
        }

        #endregion IDisposable Members
    }
}
