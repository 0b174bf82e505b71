namespace RENVAFEN
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Windows.Forms;

  using DC.GUI;
  using TALDAVIA.DC;
  using global::RENVAFEN.GUI;

  /// <summary>
  /// First wizard page: choose the data source among the connectors in the program's folder.
  /// </summary>
  public class FormDataSource : FormWizardBase
  {
    private readonly RENVAFEN _main;
    private ListBox _connectors;

    public FormDataSource(RENVAFEN main)
    {
      this._main = main;
      this.InitializeComponent();
      this.Header = "Choose the data source";

      try
      {
        List<IConnector> connectors = new List<IConnector>(main.EnumerateConnectors());
        connectors.Sort((a, b) => string.Compare(a.Description, b.Description, StringComparison.CurrentCultureIgnoreCase));
        foreach (IConnector connector in connectors)
        {
          this._connectors.Items.Add(connector);
        }
      }
      catch (Exception e)
      {
        OblaNix.ShowError(e.Message, e);
      }
      if (this._connectors.Items.Count > 0)
      {
        this._connectors.SelectedIndex = 0;
      }
    }

    public override void OnNextClick(object sender, EventArgs eventArgs)
    {
      IConnector connector = this._connectors.SelectedItem as IConnector;
      if (connector == null)
      {
        OblaNix.ShowInfo("Please choose a data source.");
        return;
      }

      // The pages are made again only for another connector, so going back keeps what was entered.
      if (connector != this._main.Connector)
      {
        this._main.Connector = connector;
        this._main.CreatePages();
      }
      base.OnNextClick(sender, eventArgs);
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
      base.OnVisibleChanged(e);

      // The pages after this one are made once a data source is chosen.
      if (this.Visible)
      {
        this[ButtonIndex.Next].Enabled = true;
      }
    }

    private void OnConnectorsDoubleClick(object sender, EventArgs eventArgs)
    {
      if (this._connectors.SelectedItem != null)
      {
        this.OnNextClick(sender, eventArgs);
      }
    }

    private void InitializeComponent()
    {
      this._connectors = new ListBox();
      this.SuspendLayout();
      // 
      // _connectors
      // 
      this._connectors.DisplayMember = "Description";
      this._connectors.IntegralHeight = false;
      this._connectors.Location = new Point(8, 117);
      this._connectors.Name = "_connectors";
      this._connectors.Size = new Size(620, 288);
      this._connectors.TabIndex = 5;
      this._connectors.DoubleClick += new EventHandler(this.OnConnectorsDoubleClick);
      // 
      // FormDataSource
      // 
      this.ClientSize = new Size(634, 455);
      this.Controls.Add(this._connectors);
      this.Name = "FormDataSource";
      this.Text = "RENVAFEN";
      this.ResumeLayout(false);
    }
  }
}
