/*
 * Holds the session settings for one SAP server and turns them into ERPConnect R3Connection
 * objects. SetParameter copies Session-scoped client, language, router and system values into
 * properties before the base class stores the parameter. Connect builds a new, unopened
 * R3Connection from those properties on each call, and callers such as Version open it themselves.
 */
using ERPConnect;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    public class SAPConnection : Connection
    {
        public string Client { get; set; }
        public string ISOLanguage { get; set; }
        public string Router { get; set; }
        public int System { get; set; }
        public SAPServerSettings Settings { get; set; }

        /// <summary>
        /// The router string is put directly in front of the host name, so router /H/gw/H/ and host
        /// app1 give /H/gw/H/app1.
        /// </summary>
        public override string ConnectionString { get { return Router + HostName; } }
        public override string Version
        {
            get
            {
                // Each read opens a new live connection and closes it when the using block ends,
                // so the getter fails when the server can't be reached.
                using (R3Connection connection = Connect())
                {
                    connection.Open();
                    string kernelRelease = connection.KernelRelease.Trim();
                    string language = connection.Language.Trim();
                    string unicode = connection.IsUnicode.ToString().ToLowerInvariant();
                    string codepage = connection.Codepage;
                    return string.Format("kernel_{0}, language_{1}, unicode_{2}, codepage_{3}", kernelRelease, language, unicode, codepage);
                }
            }
        }

        public SAPConnection(IConnector connector)
            : base(connector)
        {
            // These fallbacks hold until SetParameter supplies client, language or router; System
            // stays 0 until then.
            Client = "800";
            ISOLanguage = "EN";
            Router = string.Empty;
        }

        public R3Connection Connect()
        {
            return new R3Connection(Router + HostName, System, UserName, Password, ISOLanguage, Client);
        }

        /// <summary>
        /// No server call is made here; the company is only bound to this connection and given the
        /// ID.
        /// </summary>
        public override ICompany Open(string id)
        {
            var us = new SAPCompany(this) { ID = id, };
            return us;
        }

        public override void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new global::System.ArgumentNullException("parameter");
            }

            // Only Session-scoped names are mapped here; every parameter, matched or not, still
            // goes on to the base SetParameter.
            if (parameter.Scope == ParameterScope.Session)
            {
                switch (parameter.Name)
                {
                    case "client":
                        Client = parameter.ValueString;
                        break;

                    case "language":
                        ISOLanguage = parameter.ValueString;
                        break;

                    case "router":
                        Router = parameter.ValueString;
                        break;

                    case "system":
                        // Convert.ToInt32 accepts a boxed number or numeric text and throws on
                        // anything else.
                        System = global::System.Convert.ToInt32(parameter.Value);
                        break;

                    default:
                        break;
                }
            }
            base.SetParameter(parameter);
        }
    }
}
