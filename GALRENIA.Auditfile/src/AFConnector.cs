/*
 * Defines the audit file connector. The constructor fills the connector's identifying fields and
 * parameter set. _AF1Parameters yields, in order, the file name, the company list, the hidden
 * first and last period bounds, the entity selection and the opening balance flag. AFCompanyList,
 * one of these parameters, does the version detection when it is refreshed with a connection.
 * Connect builds an AFConnection from the parameters, and Select copies the chosen company's
 * financial year into both ends of the year range.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Connector for Auditfiles 1.0/2.0/3.x
    /// </summary>
    public class AFConnector : Connector
    {
        public AFConnector() :
            base()
        {
            _id = new Guid("{6E41F35E-3299-4de2-BFD2-A5370E834385}");
            _database = "ASCII/XML";
            _description = "Auditfiles 1.0/2.0/3.x";
            _package = "Auditfile";
            _released = new DateTime(2010, 7, 22);
            // The version string is taken from the running assembly with all four parts, so it
            // follows the build.
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            // _AF1Parameters is an iterator, so each enumeration creates new Parameter objects and
            // a new AFCompanyList.
            _parameters = _AF1Parameters;
            _helpName = "Auditfile";
            _supportedEntities = (EntitySelectionFlags)10236;
        }

        static protected IEnumerable<IParameter> _AF1Parameters
        {
            get
            {
                yield return new Parameter()
                {
                    Name = "filename",
                    Value = string.Empty,
                    Scope = ParameterScope.File,
                    Type = ParameterType.FileName,
                    // File to open/close
                    Default = new ParameterFileName()
                    {
                        FileName = string.Empty,
                        Filter = "Auditfiles|*.adf;*.xaf|All files (*.*)|*.*",
                        Title = "Select the 1.0/2.0/3.x Auditfile"
                    },
                    Optional = false,
                    DisplayName = "File name",
                    Description = "Select the Auditfile 1.0/2.0/3.x file",
                    Group = "File name"
                };

                yield return new AFCompanyList()
                {
                    Name = "company",
                    Scope = ParameterScope.Company,
                    Type = ParameterType.ObjectList,
                    DisplayName = "Company",
                    Description = "List of companies",
                    Group = "Company"
                };
                // Both period bounds are hidden from the user, with values 0 and 999 unless they
                // are set elsewhere.
                yield return new Parameter()
                {
                    Name = "periodfirst",
                    Value = 0,
                    Scope = ParameterScope.Company,
                    Type = ParameterType.NumberRange,
                    Default = new ParameterNumberDefault(0,0,54),
                    Optional = false,
                    DisplayName = "First period",
                    Group = "Company",
                    IsVisible = false
                };
                yield return new Parameter()
                {
                    Name = "periodlast",
                    Value = 999,
                    Scope = ParameterScope.Company,
                    Type = ParameterType.NumberRange,
                    Default = new ParameterNumberDefault(999,0,999),
                    Optional = false,
                    DisplayName = "Last period",
                    Group = "Company",
                    IsVisible = false
                };

                yield return new Parameter()
                {
                    Name = "Entities",
                    Scope = ParameterScope.Company,
                    Type = ParameterType.EntitySelection,
                };

                yield return new Parameter()
                {
                    Name = "ExportOpeningBalance",
                    Value = true,
                    Selection = SelectionFlags.PeriodsDataEntry,
                    Scope = ParameterScope.File,
                    Type = ParameterType.Boolean,
                    Default = true,
                    Optional = false,
                    DisplayName = "Include opening balance",
                    Description = "Include opening balance",
                    Group = "File name"
                };
            }
        }

        /// <summary>
        /// The prerequisite check always passes.
        /// </summary>
        public override bool PreRequirementsAreMet
        {
            get { return true; }
        }

        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            AFConnection connection = new AFConnection(this);
            // SetParameters hands the parameter values to the connection, which otherwise holds
            // only its connector.
            connection.SetParameters(parameters);
            return connection;
        }

        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            Selection selection = new Selection();
            selection.SetParameters(parameters);
            // Select expects the chosen company to be an AFCompany. The first and last year are
            // both set to its ActualFinancialYear, so the year range starts and ends in that
            // single year.
            selection.General.YearPeriodFirst.Year = (selection.Company as AFCompany).ActualFinancialYear;
            selection.General.YearPeriodLast.Year = (selection.Company as AFCompany).ActualFinancialYear;
            return selection;
        }
    }
}
