namespace RENVAFEN
{
  using System;
  using System.Data;
  using System.Data.Sql;
  using System.Drawing;
  using System.Windows.Forms;

  using DevExpress.XtraEditors;
  using global::RENVAFEN.GUI;

  /// <summary>
  /// Dialog to choose a SQL Server: the servers that answer on the network are listed, and any
  /// other name can be typed.
  /// </summary>
  public class FormSQLServer : FormBase
  {
    private ListBox _servers;
    private TextEdit _server;
    private SimpleButton _ok;
    private SimpleButton _cancel;

    public FormSQLServer()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// The chosen server.
    /// </summary>
    public string SelectedServer
    {
      get { return this._server.Text.Trim(); }
    }

    /// <summary>
    /// List the servers on the network.
    /// </summary>
    public override bool Initialize()
    {
      this._servers.Items.Clear();
      try
      {
        DataTable sources = SqlDataSourceEnumerator.Instance.GetDataSources();
        foreach (DataRow row in sources.Rows)
        {
          string server = Convert.ToString(row["ServerName"]);
          string instance = Convert.ToString(row["InstanceName"]);
          this._servers.Items.Add(string.IsNullOrEmpty(instance) ? server : server + "\\" + instance);
        }
      }
      catch (Exception)
      {
        // Where the network can't be browsed the list stays empty and the name is typed.
      }
      return base.Initialize();
    }

    private void OnServerChanged(object sender, EventArgs eventArgs)
    {
      if (this._servers.SelectedItem != null)
      {
        this._server.Text = this._servers.SelectedItem.ToString();
      }
    }

    private void OnServerDoubleClick(object sender, EventArgs eventArgs)
    {
      if (this._servers.SelectedItem != null)
      {
        this.DialogResult = DialogResult.OK;
      }
    }

    private void InitializeComponent()
    {
      this._servers = new ListBox();
      this._server = new TextEdit();
      this._ok = new SimpleButton();
      this._cancel = new SimpleButton();
      this.SuspendLayout();
      // 
      // _servers
      // 
      this._servers.IntegralHeight = false;
      this._servers.Location = new Point(12, 12);
      this._servers.Name = "_servers";
      this._servers.Size = new Size(360, 200);
      this._servers.TabIndex = 0;
      this._servers.SelectedIndexChanged += new EventHandler(this.OnServerChanged);
      this._servers.DoubleClick += new EventHandler(this.OnServerDoubleClick);
      // 
      // _server
      // 
      this._server.Location = new Point(12, 220);
      this._server.Name = "_server";
      this._server.Size = new Size(360, 20);
      this._server.TabIndex = 1;
      // 
      // _ok
      // 
      this._ok.DialogResult = DialogResult.OK;
      this._ok.Location = new Point(216, 250);
      this._ok.Name = "_ok";
      this._ok.Size = new Size(75, 23);
      this._ok.TabIndex = 2;
      this._ok.Text = "OK";
      // 
      // _cancel
      // 
      this._cancel.DialogResult = DialogResult.Cancel;
      this._cancel.Location = new Point(297, 250);
      this._cancel.Name = "_cancel";
      this._cancel.Size = new Size(75, 23);
      this._cancel.TabIndex = 3;
      this._cancel.Text = "Cancel";
      // 
      // FormSQLServer
      // 
      this.AcceptButton = this._ok;
      this.CancelButton = this._cancel;
      this.ClientSize = new Size(384, 285);
      this.Controls.Add(this._servers);
      this.Controls.Add(this._server);
      this.Controls.Add(this._ok);
      this.Controls.Add(this._cancel);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FormSQLServer";
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Select the SQL server";
      this.ResumeLayout(false);
    }
  }
}
