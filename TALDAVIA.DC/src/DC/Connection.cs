using System;
using System.Collections.Generic;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Base connection that keeps parameters and maps the known connection-scope names onto typed
    /// fields. Subclasses supply ConnectionString, Version and Open.
    /// </summary>
    public class Connection : IConnection, IDisposable, IEmpty
    {
        #region Protected Fields

        /// <summary>
        /// Instance of an empty connection.
        /// </summary>
        public static readonly Connection Empty = new Connection(DC.Connector.Empty);

        /// <summary>
        /// Keys ignore case, so "Host" and "host" replace each other here. The switch in
        /// SetParameter, however, matches only the lowercase names.
        /// </summary>
        protected readonly Dictionary<string, IParameter> _parameters = new Dictionary<string, IParameter>(StringComparer.OrdinalIgnoreCase);

        protected int _hostPort;

        protected bool _integratedSecurity;

        protected bool _importCancelled;

        protected IConnector _connector = DC.Connector.Empty;

        protected string _hostName = string.Empty;

        protected string _prefix = string.Empty;

        protected string _database = string.Empty;

        protected string _fileName = string.Empty;

        protected string _userName = string.Empty;

        protected string _password = string.Empty;

        #endregion Protected Fields

        #region Protected Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="Connection" /> class from being created.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <exception cref="System.ArgumentNullException">connector</exception>
        protected Connection(IConnector connector)
        {
            if (connector == null)
            {
                // Empty is built with Connector.Empty, so every instance has a connector.
                throw new ArgumentNullException("connector");
            }

            _connector = connector;
        }

        #endregion Protected Constructors

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public bool IsEmpty
        {
            // This is a reference comparison with the shared Empty instance.
            get { return (this == Empty); }
        }

        /// <summary>
        /// Gets the connector.
        /// </summary>
        /// <value>The connector.</value>
        public IConnector Connector
        {
            get { return _connector; }
        }

        /// <summary>
        /// Gets the name of the host.
        /// </summary>
        /// <value>The name of the host.</value>
        public string HostName
        {
            get { return _hostName; }
            set { _hostName = value; }
        }

        /// <summary>
        /// Gets the host port.
        /// </summary>
        /// <value>The host port.</value>
        public int HostPort
        {
            get { return _hostPort; }
            set { _hostPort = value; }
        }

        /// <summary>
        /// Gets the name of the dataase.
        /// </summary>
        /// <value>The name of the dataase.</value>
        public string Database
        {
            get { return _database; }
            set { _database = value; }
        }

        /// <summary>
        /// Gets the prefix.
        /// </summary>
        public string Prefix
        {
            get { return _prefix; }
            set { _prefix = value; }
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Gets the integrated security.
        /// </summary>
        /// <value>The integrated security.</value>
        public bool IntegratedSecurity
        {
            get { return _integratedSecurity; }
            set { _integratedSecurity = value; }
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public virtual string ConnectionString
        {
            // The base returns an empty string. Subclasses build the real string from the fields.
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        public IEnumerable<IParameter> Parameters
        {
            // This is a live view of the dictionary in no set order. Calling SetParameter while
            // enumerating it throws InvalidOperationException.
            get { return _parameters.Values; }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public virtual string Version
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [import cancelled].
        /// </summary>
        /// <value><c>true</c> if [import cancelled]; otherwise, <c>false</c>.</value>
        public bool ImportCancelled
        {
            get { return _importCancelled; }
            set { _importCancelled = value; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Instance of Parameter object.</returns>
        /// <exception cref="System.ArgumentNullException">name</exception>
        public IParameter GetParameter(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            IParameter value;

            // An unknown name returns Parameter.Empty, never null.
            if (!_parameters.TryGetValue(name, out value))
            {
                return Parameter.Empty;
            }

            return value;
        }

        /// <summary>
        /// Opens the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>Instance of Company object.</returns>
        public virtual ICompany Open(string id)
        {
            return Company.Empty;
        }

        /// <summary>
        /// Sets the parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <exception cref="System.ArgumentNullException">parameter</exception>
        public virtual void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            // Every parameter is stored whatever its scope. Only connection-scope ones are mapped
            // to fields and get the update hook.
            _parameters[parameter.Name] = parameter;
            if (parameter.Scope == ParameterScope.Connection)
            {
                // The match is case-sensitive. "Host" is stored above but does not set HostName.
                switch (parameter.Name)
                {
                    case "host":
                    case "hostname":
                    case "server":
                    case "servername":
                        HostName = parameter.ValueString;
                        break;

                    case "port":
                    case "hostport":
                        // Non-numeric or out-of-range text throws FormatException or
                        // OverflowException. The parameter is already stored by then.
                        HostPort = Int32.Parse(parameter.ValueString);
                        break;

                    case "database":
                        Database = parameter.ValueString;
                        break;

                    case "filename":
                        FileName = parameter.ValueString;
                        break;

                    case "integratedsecurity":
                        // Value must be a boxed bool. Any other type throws InvalidCastException,
                        // and null throws NullReferenceException.
                        IntegratedSecurity = (bool)parameter.Value;
                        break;

                    case "user":
                    case "username":
                        UserName = parameter.ValueString;
                        break;

                    case "password":
                        Password = parameter.ValueString;
                        break;

                    case "prefix":
                    case "tableprefix":
                        Prefix = parameter.ValueString;
                        break;
                }

                // The hook is assigned only when none is set, so a handler attached elsewhere is
                // kept.
                if (parameter.OnUpdate == null)
                {
                    parameter.OnUpdate = SetParameter;
                }
            }
        }

        /// <summary>
        /// Sets the parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <exception cref="System.ArgumentNullException">parameters</exception>
        public void SetParameters(IEnumerable<IParameter> parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            try
            {
                // Parameters are applied in order. When one fails, the earlier ones stay applied.
                foreach (IParameter parameter in parameters)
                {
                    SetParameter(parameter);
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept. The original type, stack trace and inner exception are
                // lost.
                throw new System.Exception(ex.Message);
            }
        }

        #endregion Public Methods

        #region IDisposable Members

        /// <summary>
        /// Finalizes an instance of the <see cref="Connection" /> class.
        /// </summary>
        ~Connection()
        {
            Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion IDisposable Members
    }
}
