/*
 * Represents one company read from an audit file. The format version in AuditfileVersion decides
 * both the dimension labels the company reports and the reader that imports its data. Versions 1
 * and 2 each get a fixed three-name list, and any other version falls through to the eight-name
 * list.
 */
using System.Collections.Generic;
using TALDAVIA.Base;
using System;

namespace TALDAVIA.DC
{
    public class AFCompany : Company
    {
        public AFCompany(IConnection connection, string id)
        {
            ID = id;
            Connection = connection;
            // Periods starts empty; AFCompanyList fills it only for version 3 files, from the
            // periods listed in the company element.
            Periods = new List<Period>();
        }

        /// <summary>
        /// These lists stay private and are handed out only as read-only wrappers through
        /// DimensionNames, so callers cannot change them.
        /// </summary>
        private List<string> _DimensionsNames_V1 = new List<string>() {"Kostenplaats", "Kostensoort", "Kostendrager" };
        private List<string> _DimensionsNames_V2 = new List<string>() { "Cost code", "Product code", "Project code" };
        private List<string> _DimensionsNames_V3 = new List<string>() { "Cost code", "Product code", "Project code", "Article Group code", "Journal code","Quantity code","Relationship code","Source code" };
        public DateTime DateFirst;
        public DateTime DateLast;
        public int f;

        public override IList<string> DimensionNames
        {
            get
            {
                if (this.AuditfileVersion == 1)
                {
                    return _DimensionsNames_V1.AsReadOnly();
                }
                else if (this.AuditfileVersion == 2)
                {
                    return _DimensionsNames_V2.AsReadOnly();
                }
                return _DimensionsNames_V3.AsReadOnly();
            }
        }

        public override void ReadPeriodTable()
        {
        }

        public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback)
        {
            // The version is read from the selection's company, not from this instance; versions
            // other than 1, 2 or 3 match no case and yield null.
            switch ((selection.Company as AFCompany).AuditfileVersion)
            {
                case 1: return new AF1CompanyReader(selection, progressCallback);
                case 2: return new AF2CompanyReader(selection, progressCallback);
                case 3: return new AF3CompanyReader(selection, progressCallback);
            }
            return null;
        }
    }
}
