using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Base connector implementation.
    /// </summary>
    public class Connector : IConnector, IDisposable, IEmpty
    {
        #region Public Static Fields

        /// <summary>
        /// Singleton empty connector.
        /// </summary>
        public static readonly IConnector Empty;

        #endregion Public Static Fields

        #region Protected Fields

        /// <summary>
        /// The identifier
        /// </summary>
        protected Guid _id = Guid.Empty;

        /// <summary>
        /// The author
        /// </summary>
        protected string _author = "Northwind Ledger Systems";

        /// <summary>
        /// The database
        /// </summary>
        protected string _database = string.Empty;

        /// <summary>
        /// The description
        /// </summary>
        protected string _description = string.Empty;

        /// <summary>
        /// This is returned by Package. The base sets no value, so it stays empty unless a subclass
        /// assigns it.
        /// </summary>
        protected string _package = string.Empty;

        /// <summary>
        /// The help name
        /// </summary>
        protected string _helpName = string.Empty;

        /// <summary>
        /// The released
        /// </summary>
        protected DateTime _released = new DateTime(2011, 6, 1);

        /// <summary>
        /// The expires on
        /// </summary>
        protected DateTime _expiresOn = DateTime.MaxValue;

        /// <summary>
        /// CheckPackageVersion compares the major.minor part of this with the assembly version, so a
        /// subclass must set a version that starts with major.minor.
        /// </summary>
        protected string _version = "0.0.0.0";
        protected IEnumerable<IParameter> _parameters;
        protected EntitySelectionFlags _supportedEntities;
        /// <summary>
        /// Set once in the static constructor from the clock at type load: 20 years back and 5
        /// ahead. Loaded in year Y, they are Y-20 and Y+5 for the life of the process.
        /// </summary>
        protected static int MinYear;
        protected static int MaxYear;
        #endregion Protected Fields

        #region Protected Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Connector" /> class.
        /// </summary>
        protected Connector()
        {
        }

        #endregion Protected Constructors

        #region Public Properties

        public bool IsEmpty
        {
            // This is a reference comparison with the shared Empty instance.
            get { return (this == Empty); }
        }

        /// <summary>
        /// Identification of this connector.
        /// </summary>
        public Guid ID
        {
            get { return _id; }
        }

        /// <summary>
        /// Gets the author.
        /// </summary>
        /// <value>The author.</value>
        public string Author
        {
            get { return _author; }
        }

        /// <summary>
        /// Gets the database.
        /// </summary>
        /// <value>The database.</value>
        public string Database
        {
            get { return _database; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return _description; }
        }

        public string Package
        {
            get { return _package; }
        }
        /// <summary>
        /// Gets the name of the help.
        /// </summary>
        /// <value>The name of the help.</value>
        public string HelpName
        {
            get { return _helpName; }
            set { _helpName = value; }
        }

        /// <summary>
        /// Gets the released.
        /// </summary>
        /// <value>The released.</value>
        public DateTime Released
        {
            get { return _released; }
        }

        /// <summary>
        /// Gets the expires on.
        /// </summary>
        /// <value>The expires on.</value>
        public DateTime ExpiresOn
        {
            get { return _expiresOn; }
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        public IEnumerable<IParameter> Parameters
        {
            get
            {
                // This is a lazy iterator. It reads _parameters when enumerated, not when the
                // property is read, and yields nothing if the field is null.
                if (_parameters != null)
                {
                    foreach (IParameter parameter in _parameters)
                    {
                        yield return parameter;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public EntitySelectionFlags SupportedEntities
        {
            get { return _supportedEntities; }
            set { _supportedEntities = value; }
        }

        /// <summary>
        /// Are all the pre-requirements for all functionalities met? This returns true except if this method
        /// is overriden (e.g. in a Toezicht connector)
        /// When checking for pre-requirements: use the overriden result as an and
        /// </summary>
        public virtual bool PreRequirementsAreMet
        {
            get
            {
                return true;
            }
        }

        #endregion Public Properties

        #region Interface IConnector Methods

        /// <summary>
        /// Connects to data source specified by the parameters.
        /// </summary>
        /// <param name="parameters">Information to connect to a database or file.</param>
        /// <returns></returns>
        public virtual IConnection Connect(IEnumerable<IParameter> parameters)
        {
            // The base never connects. Callers check IsEmpty on the result.
            return Connection.Empty;
        }

        /// <summary>
        /// Selects the specified target of financial history data to be extracted.
        /// </summary>
        /// <param name="parameters">Parameters to specify the selection.</param>
        /// <returns></returns>
        public virtual ISelection Select(IEnumerable<IParameter> parameters)
        {
            return Selection.Empty;
        }

        /// <summary>
        /// Validates the specified parameter.
        /// </summary>
        /// <param name="parameter">IParameter.</param>
        /// <returns>True if valid.</returns>
        public virtual bool Validate(IEnumerable<IParameter> parameters, string name, object value, ref string error)
        {
            // The base accepts any value and leaves error untouched.
            return true;
        }

        public bool CheckPackageVersion()
        {
            string baseVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
            if (Version == baseVersion || Version.StartsWith(baseVersion + ".", StringComparison.Ordinal))
                return true;
            else
                return false;
        }

        public string GetBaseVersionDC()
        {
            // This is major.minor of the assembly that contains Connector, not of the calling
            // plug-in.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
        }

        public string GetMinimumRequiredVersionFDS()
        {
            return "6.1";
        }

        #endregion Interface IConnector Methods

        #region Public Static Methods

        /// <summary>
        /// Enumerates the connectors.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>IEnumerable<IConnector>.</returns>
        /// <exception cref="System.ArgumentNullException">path</exception>
        public static IEnumerable<IConnector> EnumerateConnectors(string path)
        {
            // Because this is an iterator, the null check runs only when enumeration starts, not
            // at the call.
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // Only the top folder is searched, unlike EnumerateDataWriters. A missing folder
            // throws DirectoryNotFoundException.
            foreach (string fileName in Directory.GetFiles(path, "GALRENIA.*.dll", SearchOption.TopDirectoryOnly))
            {
                Type[] typearr;

                try
                {
                    // LoadFrom keeps loaded assemblies in the AppDomain. Files that are not
                    // assemblies, or whose types fail to load, are skipped. Other load errors
                    // propagate and end the enumeration.
                    Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(fileName));
                    typearr = assembly.GetTypes();
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                catch (ReflectionTypeLoadException)
                {
                    continue;
                }

                foreach (Type type in typearr)
                {
                    // The interface is matched by full name, which is looser than the IsSubclassOf
                    // check below.
                    if (type.GetInterface("TALDAVIA.DC.IConnector") == null)
                    {
                        continue;
                    }

                    // Only public parameterless constructors qualify. Other types are skipped.
                    ConstructorInfo ctor = type.GetConstructor(
                        new Type[]
                        {
                        });

                    if (ctor == null)
                    {
                        continue;
                    }

                    // Each type is instantiated before the subclass check, so constructors also
                    // run for types that are then discarded. A throwing constructor ends the
                    // enumeration with TargetInvocationException.
                    var adaptorObject = ctor.Invoke(new object[]
                    {
                    }) as IConnector;

                    // lets check if the have the right type.
                    if (type.IsSubclassOf(typeof (Connector)))
                    {
                        yield return adaptorObject;
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates the data writers.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>IEnumerable<System.Type>.</returns>
        /// <exception cref="System.ArgumentNullException">path</exception>
        public static IEnumerable<Type> EnumerateDataWriters(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // Subfolders are searched too, unlike EnumerateConnectors. Types are returned, not
            // instances, and abstract subclasses are included, so callers must check before
            // creating one.
            foreach (string fileName in Directory.GetFiles(path, "GALRENIA.*.dll", SearchOption.AllDirectories))
            {
                Type[] typearr;

                try
                {
                    Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(fileName));
                    typearr = assembly.GetTypes();
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                catch (ReflectionTypeLoadException)
                {
                    continue;
                }

                foreach (Type type in typearr)
                {
                    // lets check if the have the right type.
                    if (type.IsSubclassOf(typeof (DataWriter)))
                    {
                        yield return type;
                    }
                }
            }
        }
        #endregion Public Static Methods

        #region IDisposable Members
        /// <summary>
        /// Finalizes an instance of the <see cref="Connector" /> class.
        /// </summary>
        ~Connector()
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

        /// <summary>
        /// The base treats every parameter group as active.
        /// </summary>
        public virtual bool IsParameterGroupActive(string parameterGroup, IConnection connection, ICompany company, ISelection selection) {
                    return true;
                }

        static Connector()
        {
            // Empty is created here, so IsEmpty holds only for this instance.
            Empty = new Connector();
            DateTime now = DateTime.Now;
            // Only the year is used, so AddYears adjusting 29 February does not change the result.
            now = now.AddYears(-20);
            MinYear = now.Year;
            now = DateTime.Now;
            now = now.AddYears(5);
            MaxYear = now.Year;
        }
    }
}
