using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.Auditfile
{
    /// <summary>
    /// Runs the hand-made audit files beside this source through the Auditfile connector as the
    /// program joins it: parameters, Connect, the company list, Select, Import, the readers.
    /// </summary>
    public class AuditfileTests
    {
        private static string Data(string name, [CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), name);
        }

        private static readonly List<string> Messages = new List<string>();

        private static bool Progress(int progress, int count, string message, Exception exception, bool cancel)
        {
            Messages.Add(message);
            return true;
        }

        /// <summary>
        /// Connects to the file and fills the company list; the list's Refresh is where the file
        /// is recognised (or refused).
        /// </summary>
        private static List<IParameter> Connect(AFConnector connector, string file, out IConnection connection)
        {
            List<IParameter> parameters = connector.Parameters.ToList();
            Parameter.Find(parameters, "filename").Value = file;
            connection = connector.Connect(parameters);
            IParameter companies = Parameter.Find(parameters, "company");
            companies.Refresh(connection);
            companies.Value = ((BindingList<AFCompanyProxy>)companies.Default)[0];
            return parameters;
        }

        private static ICompanyReader Import(string file, out ISelection selection)
        {
            var connector = new AFConnector();
            IConnection connection;
            List<IParameter> parameters = Connect(connector, file, out connection);
            selection = connector.Select(parameters);
            return selection.Company.Import(selection, Progress);
        }

        [Fact]
        public void Xaf32FileImportsEveryEntity()
        {
            ISelection selection;
            ICompanyReader reader = Import(Data("handmade-3.2.xaf"), out selection);
            try
            {
                var company = (AFCompany)selection.Company;
                Assert.Equal("HM01", company.ID);
                Assert.Equal("Handmade Trading BV", company.Description);
                Assert.Equal(2023, selection.General.YearPeriodFirst.Year);
                // The opening balance makes the first period 0.
                Assert.Equal(new[] { 0, 2 }, company.Periods.Select(p => p.FinancialPeriod).ToArray());

                Assert.Equal(new[] { "1000", "1300", "1600", "1500", "1510", "4000", "8000" }, reader.ReadLedgerAccounts().Select(l => l.ID).ToArray());
                Assert.Equal(LedgerAccountType.Result, reader.ReadLedgerAccounts().Single(l => l.ID == "8000").Type);

                Debtor debtor = reader.ReadDebtors().Single();
                Assert.Equal("D100", debtor.ID);
                Assert.Equal("Amersfoort", debtor.StreetAddress.City);
                Assert.Equal("Market Square 3", debtor.StreetAddress.Street);
                Assert.Equal("NL91ABNA0417164300", debtor.BankAccount[0]);
                Assert.Equal("C200", reader.ReadCreditors().Single().ID);

                TaxCode tax = reader.ReadTaxCodes().First();
                Assert.Equal("H", tax.ID);
                Assert.Equal("1500", tax.LedgerAccountPayable);

                Assert.Equal(new[] { "TALDAVIA", "V", "I" }, reader.ReadJournals().Select(j => j.ID).OrderBy(id => id == "TALDAVIA" ? 0 : 1).ToArray());

                List<JournalEntry> entries = reader.ReadJournalEntries().ToList();
                // Three opening balance lines in the starting-balance journal, six transaction lines.
                Assert.Equal(9, entries.Count);
                Assert.Equal(800m, entries.Where(e => e.FinancialPeriod == 0).Sum(e => e.DebitAmount));
                JournalEntry revenue = entries.Single(e => e.LedgerAccountID == "8000");
                Assert.Equal(100m, revenue.CreditAmount);
                Assert.Equal("H", revenue.VATCode);
                Assert.Equal(-21m, revenue.VATAmount);
                Assert.Equal(1, revenue.FinancialPeriod);
                Assert.Equal("K10", revenue.Dimensions[0].Value);
                Assert.Equal("D100", entries.Single(e => e.LedgerAccountID == "1300" && e.FinancialPeriod == 1).DebtorID);
                Assert.Equal("C200", entries.Single(e => e.LedgerAccountID == "1600" && e.FinancialPeriod == 2).CreditorID);

                // Open items come from the opening balance subledger.
                AccountReceivable ar = reader.ReadAccountsReceivable().Single();
                Assert.Equal("D100", ar.DebtorID);
                Assert.Equal(300m, ar.InvoiceAmount);
                Assert.Equal("2022-090", ar.InvoiceNumber);

                List<DebtorEntry> debtorEntries = reader.ReadDebtorEntries().ToList();
                Assert.Equal(121m, debtorEntries.Single().TotalAmount);
                Assert.Equal(1, debtorEntries.Single().FinancialPeriod);
                Assert.Equal(-242m, reader.ReadCreditorEntries().Single().TotalAmount);

                Assert.Equal(new[] { "January", "February" }, reader.ReadPeriods().Select(p => p.Description).ToArray());
            }
            finally
            {
                ((IDisposable)reader).Dispose();
            }
        }
    }
}
