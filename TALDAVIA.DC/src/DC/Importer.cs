/*
 * Copies a company's bookkeeping data from a reader into a DataWriter, one entity type at a time,
 * and reports every step through a progress callback. The constructor takes the writer, Open and
 * Create pass straight through to it, and Import does the work. Import first logs the connector,
 * version and visible parameters, then asks the company for an ICompanyReader. For each flag set
 * in the selection, it opens the writer for that entity, writes all records inside one database
 * transaction, and closes the writer again. A failure in one entity is reported and later entities
 * still run; a cancel flag on the connection is checked before each entity, and skipped entities
 * are gathered into a text list that decides the result together with any failure.
 */
namespace TALDAVIA.DC
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// All storage work goes through _writer; Import is the only member that reads a selection or a
    /// reader.
    /// </summary>
    public class Importer : IDisposable
    {
        /// <summary>
        /// Set once by the constructor and cleared by Dispose; after that, Close does nothing and
        /// the other members that use it would throw NullReferenceException.
        /// </summary>
        private DataWriter _writer;
        /// <summary>
        /// Comma-separated enum names of selected entities skipped because of cancellation, built
        /// by NotExtracted and read at the end of Import; it starts empty and is only ever appended
        /// to.
        /// </summary>
        private string _notExtracted = string.Empty;

        /// <summary>
        /// A null writer is rejected here, so later members can use _writer without a check until
        /// Dispose clears it.
        /// </summary>
        public Importer(DataWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            _writer = writer;
        }

        /// <summary>
        /// Closes the writer but keeps the reference, so a later Dispose still disposes it; the
        /// null check makes Close harmless after Dispose.
        /// </summary>
        public void Close()
        {
            if (_writer != null)
            {
                _writer.Close();
            }
        }

        /// <summary>
        /// The parameter list goes to the writer unchanged; no checks are made here.
        /// </summary>
        public void Create(IList<IParameter> parameters)
        {
            _writer.Create(parameters);
        }

        /// <summary>
        /// Returns true only when no selected entity threw and, if a cancel was seen, no selected
        /// entity was skipped. The callback's first integer is 25 or 37 for stage lines, 0 for most
        /// others and -1 at the very end; the second is 1 for intermediate ticks and per-dimension
        /// lines. The final bool is always false in this method, and the callback's return value is
        /// never read.
        /// </summary>
        public bool Import(ISelection selection, ImportProgressCallback progressCallback)
        {
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }

            // Only the concrete Connection type carries the cancel flag; for any other connection
            // type conn stays null, every cancel check passes, and all selected entities run.
            Connection conn;
            // A null Company throws here, before the try block, so the caller gets the exception
            // and no final callback is sent.
            conn = selection.Company.Connection as Connection;
            if (conn != null)
            {
                // A cancel left over from an earlier run is cleared; without this, a new import
                // would skip every entity straight away.
                if (conn.ImportCancelled == true)
                    conn.ImportCancelled = false;
            }

            // A null callback becomes one that ignores its arguments and returns true, so the rest
            // of the method can call it without checks.
            if (progressCallback == null)
            {
                progressCallback = delegate(int p, int c, string m, Exception e, bool cb) { return true; };
            }

            // Becomes false in any per-entity catch; it never stops later entities from running.
            bool success = true;

            try
            {
                ICompany company;
                company = selection.Company;

                // Header lines pass 0 for both integers, so they are plain log lines rather than
                // progress steps.
                progressCallback(0, 0, "Connector: " + company.Connection.Connector.Description + " (" + company.Connection.Connector.Version + ")", null, false);

                // Only an exact empty string suppresses the version line.
                if (company.Connection.Version != string.Empty)
                {
                    progressCallback(0, 0, " > version=" + company.Connection.Version, null, false);
                }

                // The package test ignores case and checks only the prefix. The suffix is ".X"
                // only when AuditfileVersion is 3, so version 3 logs "3.X" and version 2 logs
                // "2.0".
                if (company.Connection.Connector.Package.ToLowerInvariant().StartsWith("auditfile"))
                {
                    string extension = ".0";

                    if (selection.Company.AuditfileVersion == 3)
                    {
                        extension = ".X";
                    }

                    progressCallback(0, 0, " > Auditfile version=" + selection.Company.AuditfileVersion.ToString() + extension, null, false);
                }

                // The parameter listing only writes to the log; nothing here changes the selection
                // or the parameters.
                progressCallback(0, 0, "Parameters: ", null, false);

                foreach (IParameter parameter in selection.Parameters)
                {
                    // A parameter is logged only when SelectParameter accepts it for the selected
                    // entities and, below, the connector reports its group as active for this
                    // connection, company and selection.
                    if (Parameter.SelectParameter(selection.Entities, parameter) == true)
                    {
                        string name = parameter.Name;
                        string value = parameter.ValueString;

                        // Passwords are masked with one asterisk per character, so "secret"
                        // becomes "******": the length stays visible but the text does not. A null
                        // ValueString would throw here and end in the outer catch.
                        if (parameter.Type == ParameterType.Password)
                        {
                            value = new string('*', value.Length);
                        }

                        if(company.Connection.Connector.IsParameterGroupActive(parameter.Group, company.Connection, company, selection) == true)
                            progressCallback(0, 0, " > " + name + "=" + value, null, false);
                    }
                }

                // The single reader serves every entity below in this fixed order. It is disposed
                // on leaving this block, which happens before the outer finally sends the last
                // callback.
                using (ICompanyReader reader = company.Import(selection, progressCallback))
                {
                    progressCallback(0, 0, "Company: " + company.Description + ", " + company.Location, null, false);
                    // 25 marks the start of reading. Every entity stage afterwards uses the same
                    // pStep of 37, so the first integer does not advance from one entity to the
                    // next.
                    progressCallback(25, 0, "Reading entities", null, false);
                    int pStep = 37;

                    // The flag test compares the masked value with the flag itself, so it holds
                    // only when every bit of that flag is set in selection.Entities. Entities run
                    // in the order of these blocks, whatever order the flags were combined in.
                    if ((selection.Entities & EntitySelectionFlags.AccountsPayable) == EntitySelectionFlags.AccountsPayable)
                    {
                        // Cancellation is checked only here, before an entity starts. In this
                        // code, a cancel raised while records are being read does not stop the
                        // current loop; it only makes the following entities skip.
                        if (conn == null || conn.ImportCancelled != true)
                        {
                            progressCallback(pStep, 0, "Processing accounts payable", null, false);

                            try
                            {
                                // Writing the Empty value with State.Open announces the entity to
                                // the writer before any record. It sits outside the inner try, so
                                // if opening throws, the matching Close is not sent and control
                                // goes straight to the catch below.
                                _writer.Write(AccountPayable.Empty, DataWriter.State.Open);

                                try
                                {
                                    // All records of one entity share this transaction. If
                                    // anything throws before Commit, the transaction is disposed
                                    // uncommitted and the exception moves on to the catch.
                                    using (System.Data.Common.DbTransaction tran = _writer.BeginTransaction())
                                    {
                                        int records = 0;

                                        foreach (AccountPayable item in reader.ReadAccountsPayable())
                                        {
                                            // The counter is incremented before the test, so ticks
                                            // fire on the 100th, 200th and later records: 250
                                            // records give 2 ticks, and fewer than 100 give none.
                                            if (++records % 100 == 0)
                                            {
                                                progressCallback(0, 1, string.Empty, null, false);
                                            }

                                            _writer.Write(item, DataWriter.State.Write);
                                        }

                                        // Commit runs only after the reader is exhausted, so the
                                        // count and writer message below are reported only for an
                                        // entity written in full.
                                        tran.Commit();

                                        // The summary reuses pStep, so it carries the same first
                                        // integer as the stage's start line.
                                        progressCallback(pStep, 0, RecordsProcessed(records), null, false);

                                        // The writer's message is read after the count and sent
                                        // only when it is neither null nor empty.
                                        string message = _writer.Message;
                                        if (!string.IsNullOrEmpty(message))
                                            progressCallback(pStep, 0, message, null, false);
                                    }
                                }
                                finally
                                {
                                    // The finally runs on both success and failure once Open has
                                    // succeeded, so every opened entity is closed before the next
                                    // one opens.
                                    _writer.Write(AccountPayable.Empty, DataWriter.State.Close);
                                }
                            }
                            catch (Exception exc)
                            {
                                // Catching every exception per entity keeps the rest of the import
                                // going. The exception object goes to the callback, and the
                                // overall result becomes false.
                                success = false;
                                progressCallback(0, 0, "ERROR: Accounts payable error occured: ", exc, false);
                            }
                        }
                        else
                        {
                            // An entity skipped by cancellation is named in the skip list instead
                            // of being treated as an error; success is left as it is.
                            NotExtracted(EntitySelectionFlags.AccountsPayable);
                        }
                    }

                    // Runs whether or not accounts payable failed; only the cancel flag can skip
                    // it.
                    if ((selection.Entities & EntitySelectionFlags.AccountsReceivable) == EntitySelectionFlags.AccountsReceivable)
                    {
                        if (conn == null || conn.ImportCancelled != true)
                        {
                            progressCallback(pStep, 0, "Processing accounts receivable", null, false);

                            try
                            {
                                _writer.Write(AccountReceivable.Empty, DataWriter.State.Open);

                                try
                                {
                                    using (System.Data.Common.DbTransaction tran = _writer.BeginTransaction())
                                    {
                                        int records = 0;

                                        foreach (AccountReceivable item in reader.ReadAccountsReceivable())
                                        {
                                            if (++records % 100 == 0)
                                            {
                                                progressCallback(0, 1, string.Empty, null, false);
                                            }

                                            _writer.Write(item, DataWriter.State.Write);
                                        }

                                        tran.Commit();

                                        progressCallback(pStep, 0, RecordsProcessed(records), null, false);

                                        string message = _writer.Message;
                                        if (!string.IsNullOrEmpty(message))
                                            progressCallback(pStep, 0, message, null, false);
                                    }
                                }
                                finally
                                {
                                    _writer.Write(AccountReceivable.Empty, DataWriter.State.Close);
                                }
                            }
                            catch (Exception exc)
                            {
                                success = false;
                                progressCallback(0, 0, "ERROR: Accounts receivable error occured: ", exc, false);
                            }
                        }
                        else
                        {
                            NotExtracted(EntitySelectionFlags.AccountsReceivable);
                        }
                    }

                    // Creditors come after both account entities; the reader is asked for each
                    // entity only when its block starts.
                    if ((selection.Entities & EntitySelectionFlags.Creditors) == EntitySelectionFlags.Creditors)
                    {
                        if (conn == null || conn.ImportCancelled != true)
                        {
                            progressCallback(pStep, 0, "Processing creditors", null, false);

                            try
                            {
                                _writer.Write(Creditor.Empty, DataWriter.State.Open);

                                try
                                {
                                    using (System.Data.Common.DbTransaction tran = _writer.BeginTransaction())
                                    {
                                        int records = 0;

                                        foreach (Creditor item in reader.ReadCreditors())
                                        {
                                            if (++records % 100 == 0)
                                            {
                                                progressCallback(0, 1, string.Empty, null, false);
                                            }

                                            _writer.Write(item, DataWriter.State.Write);
                                        }

                                        tran.Commit();

                                        progressCallback(pStep, 0, RecordsProcessed(records), null, false);

                                        string message = _writer.Message;
                                        if (!string.IsNullOrEmpty(message))
                                            progressCallback(pStep, 0, message, null, false);
                                    }
                                }
                                finally
                                {
                                    _writer.Write(Creditor.Empty, DataWriter.State.Close);
                                }
                            }
                            catch (Exception exc)
                            {
                                success = false;
                                progressCallback(0, 0, "ERROR: Creditors error occured: ", exc, false);
                            }
                        }
                        else
                        {
                            NotExtracted(EntitySelectionFlags.Creditors);
                        }
                    }

                    // Each entity has its own transaction, so a failure here leaves the creditors
                    // already committed above in place.
                    if ((selection.Entities & EntitySelectionFlags.CreditorEntries) == EntitySelectionFlags.CreditorEntries)
                    {
                        if (conn == null || conn.ImportCancelled != true)
                        {
                            progressCallback(pStep, 0, "Processing creditor entries", null, false);

                            try
                            {
                                _writer.Write(CreditorEntry.Empty, DataWriter.State.Open);

                                try
                                {
                                    using (System.Data.Common.DbTransaction tran = _writer.BeginTransaction())
                                    {
                                        int records = 0;

                                        foreach (CreditorEntry item in reader.ReadCreditorEntries())
                                        {
                                            if (++records % 100 == 0)
                                            {
                                                progressCallback(0, 1, string.Empty, null, false);
                                            }

                                            _writer.Write(item, DataWriter.State.Write);
                                        }

                                        tran.Commit();

                                        progressCallback(pStep, 0, RecordsProcessed(records), null, false);

                                        string message = _writer.Message;
                                        if (!string.IsNullOrEmpty(message))
                                            progressCallback(pStep, 0, message, null, false);
                                    }
                                }
                                finally
                                {
                                    _writer.Write(CreditorEntry.Empty, DataWriter.State.Close);
                                }
                            }
                            catch (Exception exc)
                            {
                                success = false;
                                progressCallback(0, 0, "ERROR: Creditor entries error occured: ", exc, false);
                            }
                        }
                        else
                        {
                            NotExtracted(EntitySelectionFlags.CreditorEntries);
                        }
                    }

                    // The records counter is local to each block, so every summary counts only its
                    // own entity.
                    if ((selection.Entities & EntitySelectionFlags.Debtors) == EntitySelectionFlags.Debtors)
                    {
                        if (conn == null || conn.ImportCancelled != true)
                        {
                            progressCallback(pStep, 0, "Processing debtors", null, false);

                            try
                            {
                                _writer.Write(Debtor.Empty, DataWriter.State.Open);

                                try
                                {
                                    using (System.Data.Common.DbTransaction tran = _writer.BeginTransaction())
                                    {
                                        int records = 0;

                                        foreach (Debtor item in reader.ReadDebtors())
                                        {
                                            if (++records % 100 == 0)
                                            {
                                                progressCallback(0, 1, string.Empty, null, false);
                                            }

                                            _writer.Write(item, DataWriter.State.Write);
                                        }

                                        tran.Commit();

                                        progressCallback(pStep, 0, RecordsProcessed(records), null, false);

                                        string message = _writer.Message;
                                        if (!string.IsNullOrEmpty(message))
                                            progressCallback(pStep, 0, message, null, false);
                                    }
                                }
                                finally
                                {
                                    _writer.Write(Debtor.Empty, DataWriter.State.Close);
                                }
                            }
                            catch (Exception exc)
                            {
                                success = false;
                                progressCallback(0, 0, "ERROR: Debtors error occured: ", exc, false);
                            }
                        }
                        else
                        {
                            NotExtracted(EntitySelectionFlags.Debtors);
                        }
                    }

                    // A transaction is begun only after Open succeeds, so there is at most one
                    // transaction per selected, non-skipped entity.
                    if ((selection.Entities & EntitySelectionFlags.DebtorEntries) == EntitySelectionFlags.DebtorEntries)
                    {
                        if (conn == null || conn.ImportCancelled != true)
                        {
                            progressCallback(pStep, 0, "Processing debtor entries", null, false);

                            try
                            {
                                _writer.Write(DebtorEntry.Empty, DataWriter.State.Open);

                                try
                                {
                                    using (System.Data.Common.DbTransaction tran = _writer.BeginTransaction())
                                    {
                                        int records = 0;

                                        foreach (DebtorEntry item in reader.ReadDebtorEntries())
                                        {
                                            if (++records % 100 == 0)
                                            {
                                                progressCallback(0, 1, string.Empty, null, false);
                                            }

                                            _writer.Write(item, DataWriter.State.Write);
                                        }

                                        tran.Commit();

                                        progressCallback(pStep, 0, RecordsProcessed(records), null, false);

                                        string message = _writer.Message;
                                        if (!string.IsNullOrEmpty(message))
                                            progressCallback(pStep, 0, message, null, false);
                                    }
                                }
                                finally
                                {
                                    _writer.Write(DebtorEntry.Empty, DataWriter.State.Close);
                                }
                            }
                            catch (Exception exc)
                            {
                                success = false;
                                progressCallback(0, 0, "ERROR: Debtor entries error occured: ", exc, false);
                            }
                        }
                        else
                        {
                            NotExtracted(EntitySelectionFlags.DebtorEntries);
                        }
                    }

                    // The writer's Message is read right after this entity's commit, so whatever
                    // it holds at that moment is reported under ledger accounts.
                    if ((selection.Entities & EntitySelectionFlags.LedgerAccounts) == EntitySelectionFlags.LedgerAccounts)
                    {
                        if (conn == null || conn.ImportCancelled != true)
                        {
                            progressCallback(pStep, 0, "Processing ledger accounts", null, false);

                            try
                            {
                                _writer.Write(LedgerAccount.Empty, DataWriter.State.Open);

                                try
                                {
                                    using (System.Data.Common.DbTransaction tran = _writer.BeginTransaction())
                                    {
                                        int records = 0;

                                        foreach (LedgerAccount item in reader.ReadLedgerAccounts())
                                        {
                                            if (++records % 100 == 0)
                                            {
                                                progressCallback(0, 1, string.Empty, null, false);
                                            }

                                            _writer.Write(item, DataWriter.State.Write);
                                        }

                                        tran.Commit();

                                        progressCallback(pStep, 0, RecordsProcessed(records), null, false);

                                        string message = _writer.Message;
                                        if (!string.IsNullOrEmpty(message))
                                            progressCallback(pStep, 0, message, null, false);
                                    }
                                }
                                finally
                                {
                                    _writer.Write(LedgerAccount.Empty, DataWriter.State.Close);
                                }
                            }
                            catch (Exception exc)
                            {
                                success = false;
                                progressCallback(0, 0, "ERROR: Ledger accounts error occured: ", exc, false);
                            }
                        }
                        else
                        {
                            NotExtracted(EntitySelectionFlags.LedgerAccounts);
                        }
                    }

                    if ((selection.Entities & EntitySelectionFlags.JournalEntries) == EntitySelectionFlags.JournalEntries)
                    {
                        if (conn == null || conn.ImportCancelled != true)
                        {
                            // Debit and credit totals start at zero for this entity and serve only
                            // the balance note in the summary line.
                            decimal dSum = 0;
                            decimal cSum = 0;

                            progressCallback(pStep, 0, "Processing journal entries", null, false);

                            try
                            {
                                _writer.Write(JournalEntry.Empty, DataWriter.State.Open);

                                try
                                {
                                    using (System.Data.Common.DbTransaction tran = _writer.BeginTransaction())
                                    {
                                        int records = 0;

                                        foreach (JournalEntry item in reader.ReadJournalEntries())
                                        {
                                            if (++records % 100 == 0)
                                            {
                                                progressCallback(0, 1, string.Empty, null, false);
                                            }

                                            // Every entry adds to both sums; decimal arithmetic
                                            // keeps amounts such as cents exact, so the test below
                                            // compares exact totals.
                                            dSum = dSum + item.DebitAmount;
                                            cSum = cSum + item.CreditAmount;

                                            _writer.Write(item, DataWriter.State.Write);
                                        }

                                        tran.Commit();

                                        // Only an exact zero difference counts as in balance.
                                        // Debits 100.00 against credits 100.00 give "(in
                                        // balance)", while 100.01 against 100.00 gives "(not in
                                        // balance!)". With no entries the totals are 0 and 0, so
                                        // the line reads in balance.
                                        if (dSum - cSum == 0)
                                            progressCallback(pStep, 0, RecordsProcessed(records) + " (in balance)", null, false);
                                        else
                                            progressCallback(pStep, 0, RecordsProcessed(records) + " (not in balance!)", null, false);

                                        string message = _writer.Message;
                                        if (!string.IsNullOrEmpty(message))
                                            progressCallback(pStep, 0, message, null, false);
                                    }
                                }
                                finally
                                {
                                    _writer.Write(JournalEntry.Empty, DataWriter.State.Close);
                                }
                            }
                            catch (Exception exc)
                            {
                                success = false;
                                progressCallback(0, 0, "ERROR: Journal entries error occured: ", exc, false);
                            }
                        }
                        else
                        {
                            NotExtracted(EntitySelectionFlags.JournalEntries);
                        }
                    }

                    // Journals use the plain summary without totals, like the other entities.
                    if ((selection.Entities & EntitySelectionFlags.Journals) == EntitySelectionFlags.Journals)
                    {
                        if (conn == null || conn.ImportCancelled != true)
                        {
                            progressCallback(pStep, 0, "Processing journals", null, false);

                            try
                            {
                                _writer.Write(Journal.Empty, DataWriter.State.Open);

                                try
                                {
                                    using (System.Data.Common.DbTransaction tran = _writer.BeginTransaction())
                                    {
                                        int records = 0;

                                        foreach (Journal item in reader.ReadJournals())
                                        {
                                            if (++records % 100 == 0)
                                            {
                                                progressCallback(0, 1, string.Empty, null, false);
                                            }

                                            _writer.Write(item, DataWriter.State.Write);
                                        }

                                        tran.Commit();

                                        progressCallback(pStep, 0, RecordsProcessed(records), null, false);

                                        string message = _writer.Message;
                                        if (!string.IsNullOrEmpty(message))
                                            progressCallback(pStep, 0, message, null, false);
                                    }
                                }
                                finally
                                {
                                    _writer.Write(Journal.Empty, DataWriter.State.Close);
                                }
                            }
                            catch (Exception exc)
                            {
                                success = false;
                                progressCallback(0, 0, "ERROR: Journals error occured: ", exc, false);
                            }
                        }
                        else
                        {
                            NotExtracted(EntitySelectionFlags.Journals);
                        }
                    }

                    if ((selection.Entities & EntitySelectionFlags.JournalEntryDimensions) == EntitySelectionFlags.JournalEntryDimensions)
                    {
                        if (conn == null || conn.ImportCancelled != true)
                        {
                            progressCallback(pStep, 0, "Processing dimensions", null, false);

                            try
                            {
                                _writer.Write(JournalEntryDimension.Empty, DataWriter.State.Open);

                                try
                                {
                                    using (System.Data.Common.DbTransaction tran = _writer.BeginTransaction())
                                    {
                                        int records = 0;
                                        // One counter per dimension name, sized from
                                        // company.DimensionNames at this point; the name list
                                        // fixes how many dimension numbers can be counted.
                                        int[] dimcount = new int[company.DimensionNames.Count];

                                        for (int c = 0; c < company.DimensionNames.Count; c++)
                                        {
                                            dimcount[c] = 0;
                                        }

                                        foreach (JournalEntryDimension item in reader.ReadJournalEntryDimensions())
                                        {
                                            if (++records % 100 == 0)
                                            {
                                                progressCallback(0, 1, string.Empty, null, false);
                                            }

                                            // Dimension numbers are 1-based: Dimension 1 counts
                                            // into dimcount[0]. A Dimension of 0, or one above
                                            // DimensionNames.Count, throws
                                            // IndexOutOfRangeException. That ends this entity in
                                            // its catch before Commit.
                                            dimcount[item.Dimension - 1]++;

                                            _writer.Write(item, DataWriter.State.Write);
                                        }

                                        tran.Commit();

                                        progressCallback(pStep, 0, RecordsProcessed(records), null, false);

                                        // After the total, one line per dimension name is sent
                                        // with 0 and 1 as the integers, in DimensionNames order,
                                        // including names with no records.
                                        for (int c = 0; c < company.DimensionNames.Count; c++)
                                        {
                                            progressCallback(0, 1, DimensionsProcessed(dimcount[c], company.DimensionNames[c]), null, false);
                                        }

                                        string message = _writer.Message;
                                        if (!string.IsNullOrEmpty(message))
                                            progressCallback(pStep, 0, message, null, false);
                                    }
                                }
                                finally
                                {
                                    _writer.Write(JournalEntryDimension.Empty, DataWriter.State.Close);
                                }
                            }
                            catch (Exception exc)
                            {
                                success = false;
                                progressCallback(0, 0, "ERROR: Dimensions error occured: ", exc, false);
                            }
                        }
                        else
                        {
                            // The skip list shows the enum name JournalEntryDimensions, not the
                            // word "dimensions" used in the progress lines.
                            NotExtracted(EntitySelectionFlags.JournalEntryDimensions);
                        }
                    }

                    // Tax codes, users and periods are the last three entities; a cancel seen
                    // before any of them adds that entity's flag name to the skip list.
                    if ((selection.Entities & EntitySelectionFlags.TaxCodes) == EntitySelectionFlags.TaxCodes)
                    {
                        if (conn == null || conn.ImportCancelled != true)
                        {
                            progressCallback(pStep, 0, "Processing tax codes", null, false);

                            try
                            {
                                _writer.Write(TaxCode.Empty, DataWriter.State.Open);

                                try
                                {
                                    using (System.Data.Common.DbTransaction tran = _writer.BeginTransaction())
                                    {
                                        int records = 0;

                                        foreach (TaxCode item in reader.ReadTaxCodes())
                                        {
                                            if (++records % 100 == 0)
                                            {
                                                progressCallback(0, 1, string.Empty, null, false);
                                            }

                                            _writer.Write(item, DataWriter.State.Write);
                                        }

                                        tran.Commit();

                                        progressCallback(pStep, 0, RecordsProcessed(records), null, false);

                                        string message = _writer.Message;
                                        if (!string.IsNullOrEmpty(message))
                                            progressCallback(pStep, 0, message, null, false);
                                    }
                                }
                                finally
                                {
                                    _writer.Write(TaxCode.Empty, DataWriter.State.Close);
                                }
                            }
                            catch (Exception exc)
                            {
                                success = false;
                                progressCallback(0, 0, "ERROR: Tax codes error occured: ", exc, false);
                            }
                        }
                        else
                        {
                            NotExtracted(EntitySelectionFlags.TaxCodes);
                        }
                    }

                    // The flag is UserNames while the reader method is ReadUsers, so a skipped
                    // users stage appears in the skip list as UserNames.
                    if ((selection.Entities & EntitySelectionFlags.UserNames) == EntitySelectionFlags.UserNames)
                    {
                        if (conn == null || conn.ImportCancelled != true)
                        {
                            progressCallback(pStep, 0, "Processing users", null, false);

                            try
                            {
                                _writer.Write(User.Empty, DataWriter.State.Open);

                                try
                                {
                                    using (System.Data.Common.DbTransaction tran = _writer.BeginTransaction())
                                    {
                                        int records = 0;

                                        foreach (User item in reader.ReadUsers())
                                        {
                                            if (++records % 100 == 0)
                                            {
                                                progressCallback(0, 1, string.Empty, null, false);
                                            }

                                            _writer.Write(item, DataWriter.State.Write);
                                        }

                                        tran.Commit();

                                        progressCallback(pStep, 0, RecordsProcessed(records), null, false);

                                        string message = _writer.Message;
                                        if (!string.IsNullOrEmpty(message))
                                            progressCallback(pStep, 0, message, null, false);
                                    }
                                }
                                finally
                                {
                                    _writer.Write(User.Empty, DataWriter.State.Close);
                                }
                            }
                            catch (Exception exc)
                            {
                                success = false;
                                progressCallback(0, 0, "ERROR: Users error occured: ", exc, false);
                            }
                        }
                        else
                        {
                            NotExtracted(EntitySelectionFlags.UserNames);
                        }
                    }

                    // Periods are the last entity, so a cancel raised while periods are being
                    // written leaves the skip list unchanged and does not affect the result.
                    if ((selection.Entities & EntitySelectionFlags.Periods) == EntitySelectionFlags.Periods)
                    {
                        if (conn == null || conn.ImportCancelled != true)
                        {
                            progressCallback(pStep, 0, "Processing periods", null, false);

                            try
                            {
                                _writer.Write(Period.Empty, DataWriter.State.Open);

                                try
                                {
                                    using (System.Data.Common.DbTransaction tran = _writer.BeginTransaction())
                                    {
                                        int records = 0;

                                        foreach (Period item in reader.ReadPeriods())
                                        {
                                            if (++records % 100 == 0)
                                            {
                                                progressCallback(0, 1, string.Empty, null, false);
                                            }

                                            _writer.Write(item, DataWriter.State.Write);
                                        }

                                        tran.Commit();

                                        progressCallback(pStep, 0, RecordsProcessed(records), null, false);

                                        string message = _writer.Message;
                                        if (!string.IsNullOrEmpty(message))
                                            progressCallback(pStep, 0, message, null, false);
                                    }
                                }
                                finally
                                {
                                    _writer.Write(Period.Empty, DataWriter.State.Close);
                                }
                            }
                            catch (Exception exc)
                            {
                                success = false;
                                progressCallback(0, 0, "ERROR: Periods error occured: ", exc, false);
                            }
                        }
                        else
                        {
                            NotExtracted(EntitySelectionFlags.Periods);
                        }
                    }


                    // Sent once, however many entities failed; the individual errors were already
                    // reported with their exceptions.
                    if (success == false)
                    {
                        progressCallback(0, 0, "ERROR: Not all selected entities were successfully extracted", null, false);
                    }
                    // The cancel lines appear only when the connection reports a cancel and at
                    // least one entity was actually skipped. A cancel that arrived after the last
                    // selected entity had started produces no cancel lines.
                    if(conn != null && conn.ImportCancelled == true)
                    {
                        if (_notExtracted.Trim().Length > 0)
                        {
                            progressCallback(0, 0, "CANCEL: Not all selected entities were successfully extracted due to cancellation of the extraction", null, false);
                            progressCallback(0, 0, string.Format("CANCEL: Therefore the following entities were not extracted: {0}", _notExtracted), null, false);
                        }
                    }

                    // Suppose no entity failed and a cancel came before creditors: the skip list
                    // is "Creditors", so the result is false. Suppose instead no entity failed and
                    // the cancel came during the last entity: the skip list is empty, so the
                    // result is true. Any failed entity makes the result false either way.
                    return (success == true) && (!(conn != null && conn.ImportCancelled == true) || !(_notExtracted.Trim().Length > 0));
                }
            }
            catch (Exception exc)
            {
                // Failures outside the per-entity catches land here, such as one while logging
                // parameters or inside company.Import; the method then returns false.
                success = false;
                progressCallback(0, 0, "ERROR: an exception occured, therefore no entities were extracted: ", exc, false);
                return success;
            }
            finally
            {
                // Runs on every exit from the try block, after the reader is disposed, with -1 for
                // both integers as the last callback of the run.
                progressCallback(-1, -1, "Finalizing import.", null, false);
            }


        }

        /// <summary>
        /// Only null is rejected; an empty string is passed on to the writer as is.
        /// </summary>
        public void Open(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }
            _writer.Open(connectionString);
        }

        /// <summary>
        /// A count of 250 gives "+ : 250 records processed".
        /// </summary>
        private string RecordsProcessed(int count)
        {
            return string.Format("+ : {0} records processed", count);
        }

        /// <summary>
        /// The name comes before the count, indented under the entity total; a dimension named Dept
        /// with 12 records gives "   &gt;    Dept : 12 records processed".
        /// </summary>
        private string DimensionsProcessed(int count, string dimName)
        {
            return string.Format("   >    {0} : {1} records processed", dimName, count);
        }

        /// <summary>
        /// Appends the flag's enum name, with ", " before every name but the first: Creditors then
        /// Debtors gives "Creditors, Debtors".
        /// </summary>
        private void NotExtracted(EntitySelectionFlags notExtracted)
        {
            if (_notExtracted.Length > 0)
            {
                _notExtracted = _notExtracted + ", ";
            }
            _notExtracted = _notExtracted + notExtracted.ToString();
        }

        #region IDisposable Members

        /// <summary>
        /// The finalizer passes false, so it only drops the reference and makes no call into the
        /// writer, which the garbage collector may already have finalized.
        /// </summary>
        ~Importer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the writer and then suppresses the finalizer, since no work remains for it.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With true, the writer is disposed; in both cases the reference is cleared, so a repeated
        /// call finds null and does nothing more.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_writer != null)
                {
                    _writer.Dispose();
                }
            }
            _writer = null;
        }

        #endregion
    }
}
