namespace RENVAFEN
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.IO;
  using System.Windows.Forms;

  using DC.GUI;
  using DevExpress.XtraEditors;
  using DevExpress.XtraEditors.Controls;
  using DevExpress.XtraEditors.DXErrorProvider;
  using DevExpress.XtraLayout;
  using TALDAVIA.DC;
  using global::RENVAFEN.GUI;

  /// <summary>
  /// Wizard page to choose the data writer and give its parameters; Next (or Finish) writes the
  /// selection on the export page.
  /// </summary>
  public class FormDestination : FormWizardBase
  {
    private readonly RENVAFEN _main;
    private readonly FormImport _formImport;
    private readonly List<Type> _writers = new List<Type>();
    private IContainer components;
    private LayoutControl _layout;
    private LayoutControlGroup _layoutGroup;
    private DXErrorProvider _errorProvider;
    private ComboBoxEdit _writer;
    private TextEdit _fileName;
    private ButtonEdit _pathName;
    private TextEdit _password;
    private SpinEdit _lineCountLimit;
    private CheckEdit _useCount;
    private TextEdit _clientName;
    private TextEdit _clientNumber;

    public FormDestination(RENVAFEN main, FormImport formImport)
    {
      this._main = main;
      this._formImport = formImport;
      this.InitializeComponent();
      this.Header = "Specify the destination";

      try
      {
        this._writers.AddRange(main.EnumerateDataWriters());
      }
      catch (Exception e)
      {
        OblaNix.ShowError(e.Message, e);
      }
      foreach (Type writer in this._writers)
      {
        this._writer.Properties.Items.Add(writer.Assembly.GetName().Name);
      }
      if (this._writers.Count > 0)
      {
        this._writer.SelectedIndex = 0;
      }
      this._pathName.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    }

    /// <summary>
    /// The writer's parameters as entered; the dimension names are the company's.
    /// </summary>
    public IList<IParameter> GetWriterParameters()
    {
      List<IParameter> parameters = new List<IParameter>
      {
        new Parameter { Name = "filename", Value = this._fileName.Text.Trim(), DisplayName = "File name" },
        new Parameter { Name = "pathname", Value = this._pathName.Text.Trim(), DisplayName = "Folder", Type = ParameterType.Directory },
        new Parameter { Name = "password", Value = this._password.Text, DisplayName = "Password", Type = ParameterType.Password, Optional = true },
        new Parameter { Name = "linecountlimit", Value = (long)this._lineCountLimit.Value, DisplayName = "Lines per file", Type = ParameterType.Number, Optional = true },
        new Parameter { Name = "usecount", Value = this._useCount.Checked ? 1 : 0, DisplayName = "Number the lines", Type = ParameterType.Number, Optional = true },
        new Parameter { Name = "clientname", Value = this._clientName.Text.Trim(), DisplayName = "Client name", Optional = true },
        new Parameter { Name = "clientnumber", Value = this._clientNumber.Text.Trim(), DisplayName = "Client number", Optional = true }
      };
      IList<string> dimensionNames = this._main.Company.DimensionNames;
      for (int i = 1; i <= 10; i++)
      {
        string dimensionName = dimensionNames != null && i <= dimensionNames.Count ? dimensionNames[i - 1] : string.Empty;
        parameters.Add(new Parameter { Name = "DimName" + i, Value = dimensionName, Optional = true });
      }
      return parameters;
    }

    public override void OnNextClick(object sender, EventArgs eventArgs)
    {
      this._errorProvider.ClearErrors();
      if (this._writer.SelectedIndex < 0)
      {
        this.ShowError(this._writer, "Choose a data writer.");
        return;
      }
      if (this._fileName.Text.Trim().Length == 0)
      {
        this.ShowError(this._fileName, "Specify a file name.");
        return;
      }
      if (!Directory.Exists(this._pathName.Text.Trim()))
      {
        this.ShowError(this._pathName, "The folder does not exist.");
        return;
      }

      // A data source whose pages never connect or select does both here.
      if (this._main.Selection.IsEmpty && !(this._main.Connect() && this._main.Select()))
      {
        return;
      }

      base.OnNextClick(sender, eventArgs);
      if (this._formImport.Visible)
      {
        this._formImport.Run(this._writers[this._writer.SelectedIndex], this.GetWriterParameters());
      }
    }

    private void ShowError(Control control, string message)
    {
      this._errorProvider.SetError(control, message);
      control.Focus();
    }

    private void SelectPathName(object sender, ButtonPressedEventArgs eventArgs)
    {
      using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
      {
        folderBrowserDialog.SelectedPath = this._pathName.Text;
        folderBrowserDialog.Description = "Select the folder.";
        if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
        {
          this._pathName.Text = folderBrowserDialog.SelectedPath;
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new Container();
      this._layout = new LayoutControl();
      this._layoutGroup = new LayoutControlGroup();
      this._errorProvider = new DXErrorProvider(this.components);
      this._writer = new ComboBoxEdit();
      this._fileName = new TextEdit();
      this._pathName = new ButtonEdit();
      this._password = new TextEdit();
      this._lineCountLimit = new SpinEdit();
      this._useCount = new CheckEdit();
      this._clientName = new TextEdit();
      this._clientNumber = new TextEdit();
      ((ISupportInitialize)(this._layout)).BeginInit();
      ((ISupportInitialize)(this._layoutGroup)).BeginInit();
      ((ISupportInitialize)(this._errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // editors
      // 
      this._writer.Name = "writer";
      this._writer.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
      this._fileName.Name = "filename";
      this._pathName.Name = "pathname";
      this._pathName.ButtonClick += new ButtonPressedEventHandler(this.SelectPathName);
      this._password.Name = "password";
      this._password.Properties.PasswordChar = '*';
      this._lineCountLimit.Name = "linecountlimit";
      this._lineCountLimit.Properties.IsFloatValue = false;
      this._lineCountLimit.Properties.MinValue = 0;
      this._lineCountLimit.Properties.MaxValue = int.MaxValue;
      this._useCount.Name = "usecount";
      this._useCount.Checked = true;
      this._clientName.Name = "clientname";
      this._clientNumber.Name = "clientnumber";
      // 
      // _layout
      // 
      this._layout.AllowCustomizationMenu = false;
      this._layout.Location = new Point(8, 117);
      this._layout.Name = "_layout";
      this._layout.Root = this._layoutGroup;
      this._layout.Size = new Size(620, 288);
      this._layout.TabIndex = 5;
      // 
      // _layoutGroup
      // 
      this._layoutGroup.AppearanceGroup.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
      this._layoutGroup.AppearanceGroup.Options.UseFont = true;
      this._layoutGroup.Name = "_layoutGroup";
      this._layoutGroup.Padding = new DevExpress.XtraLayout.Utils.Padding(4, 4, 4, 4);
      this._layoutGroup.Text = "Destination";
      this._layoutGroup.AddItem("Data writer", this._writer);
      this._layoutGroup.AddItem("File name", this._fileName);
      this._layoutGroup.AddItem("Folder", this._pathName);
      this._layoutGroup.AddItem("Password", this._password);
      this._layoutGroup.AddItem("Lines per file (0: no limit)", this._lineCountLimit);
      this._layoutGroup.AddItem("Number the lines", this._useCount);
      this._layoutGroup.AddItem("Client name", this._clientName);
      this._layoutGroup.AddItem("Client number", this._clientNumber);
      // 
      // _errorProvider
      // 
      this._errorProvider.ContainerControl = this;
      // 
      // FormDestination
      // 
      this.ClientSize = new Size(634, 455);
      this.Controls.Add(this._layout);
      this.Name = "FormDestination";
      this.Text = "RENVAFEN";
      ((ISupportInitialize)(this._layout)).EndInit();
      ((ISupportInitialize)(this._layoutGroup)).EndInit();
      ((ISupportInitialize)(this._errorProvider)).EndInit();
      this.ResumeLayout(false);
    }
  }
}
