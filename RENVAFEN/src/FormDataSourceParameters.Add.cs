namespace RENVAFEN
{
  using System;
  using System.Windows.Forms;

  using DevExpress.XtraEditors;
  using DevExpress.XtraEditors.Controls;
  using DevExpress.XtraGrid;
  using DevExpress.XtraGrid.Views.Grid;
  using DevExpress.XtraLayout;
  using DevExpress.XtraLayout.Utils;
  using TALDAVIA.DC;

  public partial class FormDataSourceParameters
  {
    /// <summary>
    /// Add an editor for the parameter to the group: the control is named after the parameter, shows
    /// its value and carries it in its Tag, as does its layout item, so that the rest of this class
    /// can read it back (the page's checks read every editor before the page is first shown). A parameter type without an editor here (the entity selection) is left to its own page.
    /// </summary>
    /// <param name="group">LayoutGroup.</param>
    /// <param name="parameter">Parameter.</param>
    public void Add(LayoutGroup group, IParameter parameter)
    {
      Control control;
      string name = parameter.Name.ToLowerInvariant();
      switch (parameter.Type)
      {
        case ParameterType.Text:
          // A SQL Server's name and database get a button that lists what the network or the
          // server has.
          if (this._main.Connector.Database == "Microsoft SQL Server" && (name == "server" || name == "database"))
          {
            ButtonEdit sqlEdit = new ButtonEdit();
            if (name == "server")
            {
              sqlEdit.ButtonClick += this.SelectSQLServer;
            }
            else
            {
              sqlEdit.ButtonClick += this.SelectSQLDatabase;
            }
            sqlEdit.EditValueChanged += this.ControlChanged;
            control = sqlEdit;
          }
          else
          {
            TextEdit textEdit = new TextEdit();
            textEdit.EditValueChanged += this.ControlChanged;
            control = textEdit;
          }
          break;

        case ParameterType.Password:
          TextEdit passwordEdit = new TextEdit();
          passwordEdit.Properties.PasswordChar = '*';
          passwordEdit.EditValueChanged += this.ControlChanged;
          control = passwordEdit;
          break;

        case ParameterType.Select:
        case ParameterType.SelectIndex:
          ComboBoxEdit comboBoxEdit = new ComboBoxEdit();
          comboBoxEdit.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
          comboBoxEdit.SelectedIndexChanged += this.ControlChanged;
          control = comboBoxEdit;
          break;

        case ParameterType.Number:
          SpinEdit spinEdit = new SpinEdit();
          spinEdit.Properties.IsFloatValue = false;
          spinEdit.EditValueChanged += this.ControlChanged;
          control = spinEdit;
          break;

        case ParameterType.Boolean:
          CheckEdit checkEdit = new CheckEdit();
          checkEdit.CheckedChanged += this.ControlChanged;
          control = checkEdit;
          break;

        case ParameterType.Date:
          DateEdit dateEdit = new DateEdit();
          dateEdit.EditValueChanged += this.ControlChanged;
          control = dateEdit;
          break;

        case ParameterType.FileName:
        case ParameterType.Directory:
        case ParameterType.Country:
        case ParameterType.Link:
          ButtonEdit buttonEdit = new ButtonEdit();
          if (parameter.Type == ParameterType.FileName)
          {
            buttonEdit.ButtonClick += this.SelectFileName;
          }
          else if (parameter.Type == ParameterType.Directory)
          {
            buttonEdit.ButtonClick += this.SelectDirectory;
          }
          buttonEdit.EditValueChanged += this.ControlChanged;
          control = buttonEdit;
          break;

        case ParameterType.ViewColumn:
        case ParameterType.DataSourceItem:
          GridControl gridControl = new GridControl();
          GridView gridView = new GridView();
          gridView.DoubleClick += this.OnGridDoubleClick;
          gridView.ColumnChanged += this.OnViewColumnChanged;
          gridControl.MainView = gridView;
          gridControl.Height = 160;
          control = gridControl;
          break;

        case ParameterType.DataSourceQuery:
          LookUpEdit lookUpEdit = new LookUpEdit();
          lookUpEdit.SelectedIndexChanged += this.ControlChanged;
          control = lookUpEdit;
          break;

        default:
          return;
      }

      control.Name = parameter.Name;
      control.Tag = parameter;
      control.Enabled = parameter.IsEnabled;
      control.Leave += this.ControlLeft;
      this.RefreshControl(control, parameter);

      LayoutControlItem item = group.AddItem(parameter.DisplayName, control);
      item.Name = parameter.Name;
      item.Tag = parameter;
      if (!parameter.IsVisible)
      {
        item.Visibility = LayoutVisibility.Never;
      }

      if (name == "yearfirst")
      {
        this._yearFirstPresent = true;
      }
    }
  }
}
