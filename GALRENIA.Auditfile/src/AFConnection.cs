/*
 * Connection for audit files that reports an empty connection string and version; opening an ID
 * yields a new AFCompany with that ID and an empty period list.
 */
using System;
using System.Xml.Schema;
using TALDAVIA.Base;
namespace TALDAVIA.DC
{
    public class AFConnection : Connection
    {
        public AFConnection(IConnector connector)
            : base(connector)
        {
        }

        #region Properties

        public const int TimeOut = 1200;
        public override string ConnectionString
        {
            get { return String.Empty; }
        }
        public override string Version
        {
            get { return String.Empty; }
        }

        #endregion

        public override ICompany Open(string id)
        {
            return new AFCompany(this, id);
        }
    }
}
