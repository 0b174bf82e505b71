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
				// With no host name the connection string is empty; otherwise MVLMAIN is opened as the
				// entered user, by the package's own driver (online: its service URL and credentials).
				if (string.IsNullOrEmpty(HostName))
				{
					return string.Empty;
				}
				return MultiVersCompany.ConnectionStringDetail(Parameters, Connector.Package, "MVLMAIN", UserName, Password);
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
