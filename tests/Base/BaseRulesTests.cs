using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.Base
{
    public class ProbeConnector : Connector
    {
        public ProbeConnector() { _description = "Probe"; }
    }

    public class ProbeConnection : Connection
    {
        public ProbeConnection() : base(new ProbeConnector()) { }
    }

    public class ProbeCompany : Company
    {
        public ProbeCompany(params Period[] periods) { Periods = new List<Period>(periods); }
    }

    public class BaseRulesTests
    {
        private static Parameter P(string name, ParameterScope scope, object value, ParameterType type = ParameterType.Text)
        {
            return new Parameter { Name = name, Scope = scope, Value = value, Type = type };
        }

        [Fact]
        public void ParametersAreRoutedByScope()
        {
            var connection = new ProbeConnection();
            // Older scope names are aliases: Database and Instance act as Connection.
            connection.SetParameters(new IParameter[]
            {
                P("server", ParameterScope.Instance, "127.0.0.1,14330"),
                P("database", ParameterScope.Database, "exact"),
                P("integratedsecurity", ParameterScope.Connection, false, ParameterType.Boolean),
                P("yearfirst", ParameterScope.Selection, 2020),
            });
            Assert.Equal("127.0.0.1,14330", connection.HostName);
            Assert.Equal("exact", connection.Database);

            var company = new ProbeCompany();
            var selection = new Selection();
            selection.SetParameters(new IParameter[]
            {
                P("company", ParameterScope.Company, company),
                P("yearfirst", ParameterScope.Runtime, 2021),
                P("periodlast", ParameterScope.Selection, 11),
                P("server", ParameterScope.Connection, "ignored"),
            });
            Assert.Same(company, selection.Company);
            Assert.Equal(2021, selection.General.YearPeriodFirst.Year);
            Assert.Equal(2021, selection.General.YearPeriodLast.Year);
            Assert.Equal(11, selection.General.YearPeriodLast.Period);
            Assert.Equal(4, selection.Parameters.Count());
        }

        [Fact]
        public void ValueStringFollowsTheType()
        {
            var list = new Parameter { Type = ParameterType.StringList, Default = new List<string> { "a", "b" }, Value = 1 };
            Assert.Equal("b", list.ValueString);
            // The wizard's Select editor stores an index: its text comes from the list.
            var select = new Parameter { Type = ParameterType.Select, Default = new List<string> { "x", "y" }, Value = 0 };
            Assert.Equal("x", select.ValueString);
            var date = new Parameter { Type = ParameterType.Date, Value = new DateTime(2024, 3, 5) };
            Assert.Equal("2024-03-05", date.ValueString);
            Assert.Equal("42", new Parameter { Type = ParameterType.Number, Value = 42 }.ValueString);
            Assert.Equal(string.Empty, new Parameter { Value = null }.ValueString);
        }

        [Fact]
        public void CompanyFindsPeriods()
        {
            var p1 = new Period { FinancialYear = 2023, FinancialPeriod = 1, DateBegin = new DateTime(2023, 1, 1), DateEnd = new DateTime(2023, 6, 30), Type = PeriodType.Regular };
            var p2 = new Period { FinancialYear = 2023, FinancialPeriod = 2, DateBegin = new DateTime(2023, 7, 1), DateEnd = new DateTime(2023, 12, 31), Type = PeriodType.Regular };
            var company = new ProbeCompany(p1, p2);
            Assert.Same(p2, company.FindHighPeriod(2023));
            Assert.Same(p1, company.FindLowPeriod(2023));
            Assert.Same(p2, company.GetPeriod(2023, 2));
            Assert.Same(p1, company.GetPeriod(2023, 0));
            // A year without periods gets a whole calendar year: low period 1, high period 12.
            Assert.Equal(12, company.FindHighPeriod(2030).FinancialPeriod);
            Assert.Equal(1, company.FindLowPeriod(2030).FinancialPeriod);
            Assert.Equal(new DateTime(2030, 12, 31), company.GetPeriod(2030, 5).DateEnd);
            // With no period table at all, the requested maximum numbers the made-up period.
            Assert.Equal(14, new ProbeCompany().FindHighPeriod(2023, 14).FinancialPeriod);
        }

        [Fact]
        public void EnumerateConnectorsLoadsPlugInsFromAFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "renvafen-plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.Copy(typeof(ProbeConnector).Assembly.Location, Path.Combine(folder, "GALRENIA.Probe.dll"));
                File.WriteAllText(Path.Combine(folder, "GALRENIA.Broken.dll"), "not an assembly");
                File.WriteAllText(Path.Combine(folder, "Other.dll"), "ignored");
                List<IConnector> connectors = Connector.EnumerateConnectors(folder).ToList();
                Assert.Contains(connectors, c => c.Description == "Probe");
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
