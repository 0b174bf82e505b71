using Parameter = TALDAVIA.DC.Parameter;

namespace TALDAVIA.DC
{
	/// <summary>
	/// Represents an open connection to a Multivers environment, such as
	/// a 'GALRENIA standaard' environment.
	/// </summary>
	public class MultiVersConnection : Connection
	{
		/// <summary>
		/// Gets the connection string.
		/// </summary>
		public override string ConnectionString
		{
			get
			{
				// With no host name the connection string is empty. The online package connects through
				// its service URL and credentials; the local driver opens MVLMAIN as the entered user.
				if (string.IsNullOrEmpty(HostName))
				{
					return string.Empty;
				}
				if (Connector.Package != "Multivers")
				{
					return MultiVersCompany.ConnectionStringDetail(Parameters, Connector.Package, "MVLMAIN", UserName, Password);
				}
                // Placeholders map to the arguments in order: {0} is the database, {1} the user id
                // and {2} the password, so reordering the arguments changes the string.
                return string.Format("Provider=MSDASQL;" +
					"OLE DB Services = -4;" + // Disable transactions!!!
					"Driver=Multivers for Windows (*.dbs);" +
					"Uid={1};Pwd={2};" +
					"Database={0};",
					"MVLMAIN",
					UserName,
					Password);
			}
		}

		/// <summary>
		/// The Connector's version
		/// </summary>
		public override string Version
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Initializes a new instance of <see href="MultiVersConnection" />.
		/// </summary>
		public MultiVersConnection(IConnector connector)
			: base(connector)
		{
		}

		/// <summary>
		/// Initializes a Multivers company connection.
		/// </summary>
		public override ICompany Open(string id)
		{
			// Each call creates a new company object bound to this connection; the id is passed
			// through as given.
			return new MultiVersCompany(this, id);
		}
	}
}
