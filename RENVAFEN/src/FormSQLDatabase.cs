namespace RENVAFEN
{
  using System;
  using System.Data.SqlClient;
  using System.Drawing;
  using System.Windows.Forms;

  using DC.GUI;
  using DevExpress.XtraEditors;
  using global::RENVAFEN.GUI;

  /// <summary>
  /// Dialog to choose one of the databases a SQL Server lists.
  /// </summary>
  public class FormSQLDatabase : FormBase
  {
    private readonly string _connectionString;
    private ListBox _databases;
    private SimpleButton _ok;
    private SimpleButton _cancel;

    public FormSQLDatabase(string connectionString)
    {
      this._connectionString = connectionString;
      this.InitializeComponent();
    }

    /// <summary>
    /// The chosen database.
    /// </summary>
    public string SelectedDatabase
    {
      get { return this._databases.SelectedItem == null ? string.Empty : this._databases.SelectedItem.ToString(); }
    }

    /// <summary>
    /// List the server's databases.
    /// </summary>
    public override bool Initialize()
    {
      this._databases.Items.Clear();
      try
      {
        using (SqlConnection connection = new SqlConnection(this._connectionString))
        {
          connection.Open();
          using (SqlCommand command = new SqlCommand("SELECT name FROM sys.databases ORDER BY name", connection))
          using (SqlDataReader reader = command.ExecuteReader())
          {
            while (reader.Read())
            {
              this._databases.Items.Add(reader.GetString(0));
            }
          }
        }
      }
      catch (Exception e)
      {
        OblaNix.ShowError(e.Message, e, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
      }
      return base.Initialize();
    }

    private void OnDatabaseDoubleClick(object sender, EventArgs eventArgs)
    {
      if (this._databases.SelectedItem != null)
      {
        this.DialogResult = DialogResult.OK;
      }
    }

    private void InitializeComponent()
    {
      this._databases = new ListBox();
      this._ok = new SimpleButton();
      this._cancel = new SimpleButton();
      this.SuspendLayout();
      // 
      // _databases
      // 
      this._databases.IntegralHeight = false;
      this._databases.Location = new Point(12, 12);
      this._databases.Name = "_databases";
      this._databases.Size = new Size(360, 228);
      this._databases.TabIndex = 0;
      this._databases.DoubleClick += new EventHandler(this.OnDatabaseDoubleClick);
      // 
      // _ok
      // 
      this._ok.DialogResult = DialogResult.OK;
      this._ok.Location = new Point(216, 250);
      this._ok.Name = "_ok";
      this._ok.Size = new Size(75, 23);
      this._ok.TabIndex = 1;
      this._ok.Text = "OK";
      // 
      // _cancel
      // 
      this._cancel.DialogResult = DialogResult.Cancel;
      this._cancel.Location = new Point(297, 250);
      this._cancel.Name = "_cancel";
      this._cancel.Size = new Size(75, 23);
      this._cancel.TabIndex = 2;
      this._cancel.Text = "Cancel";
      // 
      // FormSQLDatabase
      // 
      this.AcceptButton = this._ok;
      this.CancelButton = this._cancel;
      this.ClientSize = new Size(384, 285);
      this.Controls.Add(this._databases);
      this.Controls.Add(this._ok);
      this.Controls.Add(this._cancel);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FormSQLDatabase";
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Select the SQL database";
      this.ResumeLayout(false);
    }
  }
}
