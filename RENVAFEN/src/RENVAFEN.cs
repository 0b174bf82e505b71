namespace RENVAFEN
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Windows.Forms;

  using DC.GUI;
  using TALDAVIA.DC;
  using global::RENVAFEN.GUI;

  /// <summary>
  /// The application: the chosen connector with its parameters, the connection, company and
  /// selection made from them, and the pages of the wizard.
  /// </summary>
  public class RENVAFEN
  {
    #region Fields read by the pages

    internal string advancedOptionsControlName = "advancedoptions";
    internal string advancedOptionsGroupName = "advanced options";
    internal bool advancedOptionsExist;
    internal int indexAdvancedOptionsForm;
    internal FormWizardBase _formDestination;
    internal FormWizardBase _formAdvancedOptions;

    #endregion

    private IConnector _connector = TALDAVIA.DC.Connector.Empty;
    private FormWizardBase _firstPage;

    /// <summary>
    /// Initializes a new instance of the RENVAFEN class.
    /// </summary>
    /// <param name="programFolder">Folder holding the connector and writer assemblies.</param>
    public RENVAFEN(string programFolder)
    {
      this.ProgramFolder = programFolder;
      this.Parameters = new List<IParameter>();
      this.Connection = TALDAVIA.DC.Connection.Empty;
      this.Company = TALDAVIA.DC.Company.Empty;
      this.Selection = TALDAVIA.DC.Selection.Empty;
    }

    public string ProgramFolder { get; private set; }

    /// <summary>
    /// The chosen connector. Choosing one takes its parameters once into Parameters (a connector
    /// may yield new objects on every pass) and forgets the connection, company and selection.
    /// </summary>
    public IConnector Connector
    {
      get
      {
        return this._connector;
      }
      set
      {
        this._connector = value;
        this.Parameters = new List<IParameter>(value.Parameters);
        this.Connection = TALDAVIA.DC.Connection.Empty;
        this.Company = TALDAVIA.DC.Company.Empty;
        this.Selection = TALDAVIA.DC.Selection.Empty;
        this.Entities = value.SupportedEntities;
      }
    }

    /// <summary>
    /// The parameters of the chosen connector, edited by the pages.
    /// </summary>
    public IList<IParameter> Parameters { get; private set; }

    public IConnection Connection { get; set; }

    public ICompany Company { get; set; }

    public ISelection Selection { get; set; }

    public EntitySelectionFlags Entities { get; set; }

    /// <summary>
    /// The connectors in the program's folder, without those that renvafen.bin beside the program
    /// disables.
    /// </summary>
    public IList<IConnector> EnumerateConnectors()
    {
      ConnectorConfiguration configuration = ConnectorConfiguration.Empty;
      string fileName = Path.Combine(this.ProgramFolder, ConnectorConfiguration.CONFIGURATION_FILENAME);
      if (File.Exists(fileName))
      {
        configuration = ConnectorConfiguration.Load(fileName);
      }

      List<IConnector> connectors = new List<IConnector>();
      foreach (IConnector connector in TALDAVIA.DC.Connector.EnumerateConnectors(this.ProgramFolder))
      {
        if (configuration.Get(connector.ID).Enabled)
        {
          connectors.Add(connector);
        }
      }
      return connectors;
    }

    /// <summary>
    /// The data writers that can be made, found in the program's folder.
    /// </summary>
    public IList<Type> EnumerateDataWriters()
    {
      List<Type> writers = new List<Type>();
      foreach (Type type in TALDAVIA.DC.Connector.EnumerateDataWriters(this.ProgramFolder))
      {
        if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null && !writers.Exists(t => t.FullName == type.FullName))
        {
          writers.Add(type);
        }
      }
      return writers;
    }

    /// <summary>
    /// Connect with the edited parameters.
    /// </summary>
    /// <returns>True when connected.</returns>
    public bool Connect()
    {
      try
      {
        IConnection connection = this.Connector.Connect(this.Parameters);
        if (connection == null || connection.IsEmpty)
        {
          OblaNix.ShowError("No connection could be made to " + this.Connector.Description + ".");
          return false;
        }
        if (!this.Connection.IsEmpty && this.Connection != connection)
        {
          this.Connection.Dispose();
        }
        this.Connection = connection;
        return true;
      }
      catch (Exception e)
      {
        OblaNix.ShowError(e.Message, e);
        return false;
      }
    }

    /// <summary>
    /// Make the selection from the edited parameters; its company becomes the current company.
    /// </summary>
    /// <returns>True when a company is selected.</returns>
    public bool Select()
    {
      try
      {
        // A selection hooks only parameters without an update hook, so the hooks of an earlier
        // selection go first and later edits reach the new one.
        foreach (IParameter parameter in this.Parameters)
        {
          if (parameter.Scope == ParameterScope.Selection)
          {
            parameter.OnUpdate = null;
          }
        }
        ISelection selection = this.Connector.Select(this.Parameters);
        if (selection == null || selection.IsEmpty || selection.Company == null)
        {
          OblaNix.ShowError("No company has been selected.");
          return false;
        }
        selection.Entities = this.Entities;
        this.Selection = selection;
        this.Company = selection.Company;
        return true;
      }
      catch (Exception e)
      {
        OblaNix.ShowError(e.Message, e);
        return false;
      }
    }

    /// <summary>
    /// Let the connector check a parameter's value.
    /// </summary>
    public bool Validate(string name, object value, ref string error)
    {
      return this.Connector.Validate(this.Parameters, name, value, ref error);
    }

    /// <summary>
    /// Write the selection through a new writer of the given type, to a file of the writer's
    /// extension, which replaces only an extension of the writers' own files.
    /// </summary>
    /// <returns>True when every selected entity was written.</returns>
    public bool Export(Type writerType, IList<IParameter> parameters, ImportProgressCallback progressCallback)
    {
      DataWriter writer = (DataWriter)Activator.CreateInstance(writerType);
      IParameter fileName = Parameter.Find(parameters, "filename");
      string name = fileName.ValueString, extension = Path.GetExtension(name).ToLowerInvariant();
      fileName.Value = (extension == ".zip" || extension == ".czr" || extension == ".fdb" ? Path.ChangeExtension(name, null) : name) + writer.FileExtension;
      writer.Selection = this.Selection;
      this.Selection.Entities = this.Entities;
      using (Importer importer = new Importer(writer))
      {
        importer.Create(parameters);
        return importer.Import(this.Selection, progressCallback);
      }
    }

    /// <summary>
    /// Make the first page, where the data source is chosen.
    /// </summary>
    /// <returns>The first page.</returns>
    public FormWizardBase Start()
    {
      FormWizardBase._formList.Clear();
      this._firstPage = new FormDataSource(this);
      FormWizardBase._formList.Add(this._firstPage);
      return this._firstPage;
    }

    /// <summary>
    /// Make the pages of the chosen connector after the first page: one page per parameter group,
    /// in the order the connector declares them, the entity page where its Entities parameter is,
    /// then the destination and the export. The pages connect on Next after the connection's
    /// parameters and select on Next where the company is chosen. An "Advanced options" group is
    /// kept aside; its check box puts it before the destination.
    /// </summary>
    public void CreatePages()
    {
      foreach (FormWizardBase page in FormWizardBase._formList.GetRange(1, FormWizardBase._formList.Count - 1))
      {
        page.FormClosed -= this.OnPageClosed;
        page.Dispose();
      }
      FormWizardBase._formList.RemoveRange(1, FormWizardBase._formList.Count - 1);
      if (this._formAdvancedOptions != null)
      {
        this._formAdvancedOptions.FormClosed -= this.OnPageClosed;
        this._formAdvancedOptions.Dispose();
      }
      this._formAdvancedOptions = null;
      this.advancedOptionsExist = false;

      List<FormWizardBase> pages = new List<FormWizardBase>();
      Dictionary<string, FormDataSourceParameters> groups = new Dictionary<string, FormDataSourceParameters>(StringComparer.OrdinalIgnoreCase);
      FormDataSourceParameters connectionPage = null;
      FormDataSourceParameters companyPage = null;
      FormDataSourceParameters lastPage = null;
      foreach (IParameter parameter in this.Parameters)
      {
        if (parameter.Type == ParameterType.EntitySelection)
        {
          if (!pages.Exists(p => p is FormEntity))
          {
            pages.Add(new FormEntity(this));
          }
          continue;
        }

        string group = parameter.Group ?? string.Empty;
        FormDataSourceParameters page;
        if (!groups.TryGetValue(group, out page))
        {
          page = new FormDataSourceParameters(this, group);
          page.GroupDescription = group;
          page.Tag = this.Connector.HelpName + ";" + group.ToLowerInvariant();
          groups.Add(group, page);
          if (group.ToLowerInvariant() == this.advancedOptionsGroupName)
          {
            this.advancedOptionsExist = true;
            this._formAdvancedOptions = page;
            page.FormClosed += this.OnPageClosed;
          }
          else
          {
            pages.Add(page);
            lastPage = page;
          }
        }
        page.Add(parameter);

        if (companyPage == null)
        {
          if (parameter.Name.ToLowerInvariant() == "company")
          {
            companyPage = page;
          }
          else if (parameter.Scope == ParameterScope.Connection)
          {
            connectionPage = page;
          }
        }
      }

      if (connectionPage == null)
      {
        connectionPage = pages.Find(p => p is FormDataSourceParameters) as FormDataSourceParameters;
      }
      if (connectionPage != null)
      {
        connectionPage.ConnectOnNext = true;
      }
      if (companyPage == null)
      {
        companyPage = lastPage;
      }
      if (companyPage != null)
      {
        companyPage.SelectOnNext = true;
      }

      FormImport import = new FormImport(this);
      this._formDestination = new FormDestination(this, import);
      pages.Add(this._formDestination);
      pages.Add(import);
      foreach (FormWizardBase page in pages)
      {
        page.FormClosed += this.OnPageClosed;
        FormWizardBase._formList.Add(page);
      }
    }

    /// <summary>
    /// A page closed by its window's close box ends the wizard, as the first page is the program's
    /// main form.
    /// </summary>
    private void OnPageClosed(object sender, FormClosedEventArgs eventArgs)
    {
      if (this._firstPage != null && sender != this._firstPage && !this._firstPage.IsDisposed)
      {
        this._firstPage.Close();
      }
    }
  }
}
