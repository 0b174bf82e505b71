/*
 * Wizard page that shows a group of parameters as DevExpress editors inside one layout group. It
 * keeps those editors consistent with each other and with the selected company's financial years
 * and periods, and writes the results back into the parameters and the application's selection.
 * Editor events feed ControlChanged and ControlLeft, which run CheckControlDependencies to clamp
 * numbers and dates, enable or disable dependent controls, reload linked lookups and decide
 * whether Finish is enabled. RefreshControl pushes a parameter's value and range into its editor,
 * ToValue reads an editor back, and the ignoreEvents flag brackets code-driven updates so they do
 * not re-enter the dependency pass. On Next the page commits and validates values, optionally
 * connects and selects, then repairs years and periods outside the company's range, while the
 * shared static wizard page list is read and, for advanced options, edited.
 */
namespace RENVAFEN
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data.SqlClient;
  using System.Drawing;
  using System.Globalization;
  using System.IO;
  using System.Windows.Forms;

  using DC.GUI;

  using DevExpress.Utils;
  using DevExpress.XtraEditors;
  using DevExpress.XtraEditors.Controls;
  using DevExpress.XtraEditors.DXErrorProvider;
  using DevExpress.XtraGrid;
  using DevExpress.XtraGrid.Columns;
  using DevExpress.XtraGrid.Views.Base;
  using DevExpress.XtraGrid.Views.Grid;
  using DevExpress.XtraGrid.Views.Grid.ViewInfo;
  using DevExpress.XtraLayout;
  using DevExpress.XtraLayout.Utils;
  using TALDAVIA.DC;
  using global::RENVAFEN.Properties;
  using global::RENVAFEN.GUI;

  /// <summary>
  /// Wizard form to specify data source parameters.
  /// </summary>
  public partial class FormDataSourceParameters : FormWizardBase
  {
    #region Private members

    /// <summary>
    /// Application object that supplies the connector, connection, company and selection read and
    /// written throughout this page, plus the Connect, Select and Validate calls used on Next.
    /// </summary>
    private readonly RENVAFEN _main;
    /// <summary>
    /// Name of the parameter group shown on this page. It is passed to IsParameterGroupActive,
    /// compared with "company" when going back, and compared with the advanced-options group name
    /// when pages are inserted into or removed from the wizard list.
    /// </summary>
    private readonly string _parameterGroup;
    /// <summary>
    /// Set true while code writes values into editors, so the resulting change and leave events are
    /// ignored by ControlChanged and ControlLeft instead of re-running CheckControlDependencies
    /// from inside itself.
    /// </summary>
    private bool ignoreEvents;
    /// <summary>
    /// DevExpress default look-and-feel component, given the "Black" skin in the constructor.
    /// </summary>
    private readonly DevExpress.LookAndFeel.DefaultLookAndFeel _lookAndFeel;
    /// <summary>
    /// Starts false and gates the year repair in OnNextClick: unless it is true, the out-of-range
    /// year branch changes nothing and shows no warning.
    /// </summary>
    private bool _yearFirstPresent = false;
    private System.ComponentModel.IContainer components;
    private LayoutControl _parameter_layout;
    private LayoutControlGroup _parameter_layout_group;
    private DXErrorProvider _error_provider;

    #endregion

    /// <summary>
    /// When true, OnNextClick calls Connect on the application after validation and stays on this
    /// page if that returns false.
    /// </summary>
    public bool ConnectOnNext { get; set; }
    /// <summary>
    /// When true, OnNextClick calls Select after any connect step and stays on this page if that
    /// returns false.
    /// </summary>
    public bool SelectOnNext { get; set; }

    /// <summary>
    /// Reads and writes the caption of the parameter layout group, which InitializeComponent first
    /// sets to "Data source parameters".
    /// </summary>
    public string GroupDescription
    {
      get { return _parameter_layout_group.Text; }
      set { _parameter_layout_group.Text = value; }
    }

    /// <summary>
    /// Initializes a new instance of the FormDataSourceParameters class.
    /// </summary>
    /// <param name="main">Application.</param>
    /// <param name="parameterGroup">Parameter group.</param>
    public FormDataSourceParameters(RENVAFEN main, string parameterGroup)
    {
      this._main = main;
      this._parameterGroup = parameterGroup;
      this.InitializeComponent();
      this.Header = "Specify data source parameters";
      this._lookAndFeel = new DevExpress.LookAndFeel.DefaultLookAndFeel();
      this._lookAndFeel.LookAndFeel.SkinName = "Black";

      // Finish starts disabled; each CheckControlDependencies pass sets it again from the
      // required-value, legality and grid checks.
      this[ButtonIndex.Finish].Enabled = false;
    }

    public override bool DisplayForm()
    {
      // Returns the connector's answer on whether this parameter group is active for the current
      // connection, company and selection.
      return this._main.Connector.IsParameterGroupActive(this._parameterGroup, this._main.Connection, this._main.Company, this._main.Selection);
    }

    /// <summary>
    /// Gets current parameter group.
    /// </summary>
    /// <returns>Current parameter group.</returns>
    public string GetParameterGroupName()
    {
      return this._parameterGroup;
    }

    /// <summary>
    /// Add parameter to group &amp; refresh GUI.
    /// </summary>
    /// <param name="parameter">Parameter.</param>
    public void Add(IParameter parameter)
    {
      // Adds the parameter to the page's root layout group through the group-based overload.
      this.Add((LayoutGroup)this._parameter_layout_group, parameter);
    }


    /// <summary>
    /// Add all parameters in the group to parameters &amp; refresh GUI.
    /// </summary>
    /// <param name="parameters">Parameters.</param>
    public void Add(IEnumerable<IParameter> parameters)
    {
      this.Add((LayoutGroup)this._parameter_layout_group, parameters);
    }

    /// <summary>
    /// Add all parameters in the group to parameters &amp; refresh GUI.
    /// </summary>
    /// <param name="group">LayoutGroup.</param>
    /// <param name="parameters">Parameters.</param>
    public void Add(LayoutGroup group, IEnumerable<IParameter> parameters)
    {
      // Adds each parameter in enumeration order through the single-parameter overload for the
      // given group.
      foreach (IParameter p in parameters)
      {
        this.Add(group, p);
      }
    }

    public void OnGridDoubleClick(object sender, EventArgs args)
    {
      // Expects sender to be the GridView. The mouse position is hit-tested, so a double-click on
      // a column header is ignored, while a double-click anywhere else in the grid acts like
      // pressing Next.
      GridView view = sender as GridView;
      Point pt = view.GridControl.PointToClient(Control.MousePosition);
      GridHitInfo info = view.CalcHitInfo(pt); 
      if (!info.InColumn)
      {
        this.OnNextClick(sender, args);
      }
    }

    /// <summary>
    /// Runs in a fixed order: clamp values as if focus were leaving, copy editor values into
    /// parameters, validate, optionally connect and select, then walk the shared wizard list to
    /// refresh entity check marks and repair out-of-range years and periods before the base class
    /// advances. Any failed step returns early and the page stays put. The year and period repairs
    /// only warn, so after them the wizard still moves on.
    /// </summary>
    public override void OnNextClick(object sender, EventArgs eventArgs)
    {
      // commit edits
      this.CheckControlDependencies(true);
      // Must follow the dependency pass, which writes clamped values back into the editors, so the
      // values copied into the parameters are the corrected ones.
      this.CopyControls();

      // validate controls
      if (!this.ValidateControls())
      {
        return;
      }

      // connect
      if (this.ConnectOnNext && !this._main.Connect())
      {
        return;
      }

      // select
      if (this.SelectOnNext && !this._main.Select())
      {
        return;
      }

      // enable entity check marks & check those marked in selection     
      foreach (FormWizardBase wizard in _formList)
      {
        // Pages are matched by their lower-cased Name, and a page named formentity is used as a
        // FormEntity.
        if (wizard.Name.ToLowerInvariant() == "formentity")
        {
          // A non-zero audit file version on the company replaces the application's entity list
          // with the connector's supported entities before the check marks are enabled and set
          // from the selection.
          if (_main.Company.AuditfileVersion != 0)
          {
            _main.Entities = _main.Selection.Company.Connection.Connector.SupportedEntities;
          }
          (wizard as FormEntity).EnableCheckMarks();
          (wizard as FormEntity).SetCheckMarks();
        }

        // catch all financial years in entities that are not listed in the current administration
        if (wizard.Name.ToLowerInvariant() == "formdatasourceparameters")
        {
          // Both years below zero means the company reports no financial years. The page shows an
          // error and stays, because extraction would have no periods to work with.
          // OnPreviousClick resets this state to zero for the company group.
          if (_main.Company.HighFinancialYear < 0 && _main.Company.LowFinancialYear < 0)
          {
            OblaNix.ShowError("The selected administration doesn't have any periods.\r\nTherefore the data can't be properly extracted.\r\nWe advise you to create the missing financial years & their periods.\r\nAfter that you can restart the data extraction.", null, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
            return;
          }

          // The range check only runs when the selection has a positive last year and the company
          // a positive highest year.
          if (_main.Selection.General.YearPeriodLast.Year > 0 && _main.Company.HighFinancialYear > 0)
          {
            int financialYear = _main.Company.HighFinancialYear;
            // For one specific connector package name, the highest extractable year is one below
            // the company's HighFinancialYear. For example, a HighFinancialYear of 2021 allows
            // years up to 2020.
            if (_main.Connection.Connector.Package.ToString() == "Microsoft Dynamics NAV")
            {
              financialYear--;
            }
            // Out of range means the last year lies above the extractable maximum or the first
            // year lies below the company's lowest year. For example, with lowest 2015 and
            // adjusted maximum 2020, a selected year of 2021 triggers the repair.
            if (_main.Selection.General.YearPeriodLast.Year > financialYear || _main.Selection.General.YearPeriodFirst.Year < _main.Company.LowFinancialYear)
            {
              if (_yearFirstPresent)
              {
                try
                {
                  // The walk over the wizard list repeats the control pass once for each page
                  // named formdatasourceparameters, but every pass edits this form's own controls.
                  foreach (FormWizardBase wiz in _formList)
                  {
                    if (wiz.Name.ToLowerInvariant() == "formdatasourceparameters")
                    {
                      foreach (Control control in this.EnumerateControls())
                      {
                        // Only controls whose Tag is a data-source-scoped parameter are touched;
                        // all others are skipped.
                        IParameter parameter = control.Tag as IParameter;
                        if (parameter != null && parameter.Scope == ParameterScope.DataSource)
                        {
                          switch (parameter.Name.ToLowerInvariant())
                          {
                            case "yearfirst":
                              // The year is forced to the maximum extractable year, and its range
                              // is narrowed to the company's lowest year through that maximum.
                              // Both selection years are set to it, so the later cases read the
                              // new year.
                              parameter.Value = financialYear;
                              parameter.Default = new ParameterNumberDefault(financialYear, _main.Selection.Company.LowFinancialYear, financialYear);
                              _main.Selection.General.YearPeriodFirst.Year = financialYear;
                              _main.Selection.General.YearPeriodLast.Year = financialYear;
                              this.RefreshControl(control, parameter);
                              break;
                            case "periodlast":
                              // Reads YearPeriodLast.Year, so it sees the repaired year only if
                              // the yearfirst control came earlier in the enumeration. The period
                              // range becomes 0 through the highest period of that year.
                              int financialPeriodNumber = _main.Selection.Company.FindHighPeriod(_main.Selection.General.YearPeriodLast.Year).FinancialPeriod;
                              parameter.Value = financialPeriodNumber;
                              parameter.Default = new ParameterNumberDefault(financialPeriodNumber, 0, financialPeriodNumber);
                              _main.Selection.General.YearPeriodLast.Period = financialPeriodNumber;
                              this.RefreshControl(control, parameter);
                              break;
                            case "dateapar":
                              // The date parameters are set to the calendar bounds of the selected
                              // last year, 31 December and 1 January, not to period dates as
                              // elsewhere.
                              parameter.Value = new DateTime(_main.Selection.General.YearPeriodLast.Year, 12, 31);
                              this.RefreshControl(control, parameter);
                              break;
                            case "dateopenbal":
                              parameter.Value = new DateTime(_main.Selection.General.YearPeriodLast.Year, 1, 1);
                              this.RefreshControl(control, parameter);
                              break;
                          }
                        }
                      }
                    }
                  }
                  // The warning names the extractable range. The catch shows the same text, so an
                  // exception during the repair still informs the user, and the method still goes
                  // on to base.OnNextClick.
                  OblaNix.ShowWarning(String.Format("The current financial year can not be extracted.\r\nThe financial years that can be extracted are {0} through {1}.", _main.Company.LowFinancialYear, financialYear), null, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
                }
                catch(Exception)
                {
                  OblaNix.ShowWarning(String.Format("The current financial year can not be extracted.\r\nThe financial years that can be extracted are {0} through {1}.", _main.Company.LowFinancialYear, financialYear), null, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
                }
              }
            }
            else if (_main.Selection.General.YearPeriodFirst.Period < 0)
            {
              // Reached when the year is in range but the first period is negative. periodfirst is
              // reset to 0, with a range of 0 through the selection's current last period.
              try
              {
                foreach (FormWizardBase wiz in _formList)
                {
                  if (wiz.Name.ToLowerInvariant() == "formdatasourceparameters")
                  {
                    foreach (Control control in this.EnumerateControls())
                    {
                      IParameter parameter = control.Tag as IParameter;
                      if (parameter != null && parameter.Scope == ParameterScope.DataSource)
                      {
                        switch (parameter.Name.ToLowerInvariant())
                        {
                          case "periodfirst":
                            parameter.Value = 0;
                            parameter.Default = new ParameterNumberDefault(0, 0, _main.Selection.General.YearPeriodLast.Period);
                            this.RefreshControl(control, parameter);
                            break;
                        }
                      }
                    }
                  }
                }
                OblaNix.ShowWarning(String.Format("The current minimum financial period can not be extracted.\r\nThe financial periods that can be extracted are 0 through {0}.", _main.Selection.Company.FindHighPeriod(_main.Selection.General.YearPeriodLast.Year).FinancialPeriod), null, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
              }
              catch (Exception)
              {
                OblaNix.ShowWarning(String.Format("The current minimum financial period can not be extracted.\r\nThe financial periods that can be extracted are 0 through {0}.", _main.Selection.Company.FindHighPeriod(_main.Selection.General.YearPeriodLast.Year).FinancialPeriod), null, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
              }
            }
            else if (_main.Selection.General.YearPeriodLast.Period > _main.Selection.Company.FindHighPeriod(_main.Selection.General.YearPeriodLast.Year, Convert.ToInt16(Parameter.Find(_main.Selection.Parameters, "periodlast").ValueString)).FinancialPeriod)
            {
              // Reached when the last period exceeds the highest period FindHighPeriod reports for
              // the last year and the stored periodlast value, which is read as Int16 from the
              // selection's parameters.
              try
              {
                foreach (FormWizardBase wiz in _formList)
                {
                  if (wiz.Name.ToLowerInvariant() == "formdatasourceparameters")
                  {
                    foreach (Control control in this.EnumerateControls())
                    {
                      IParameter parameter = control.Tag as IParameter;
                      if (parameter != null && parameter.Scope == ParameterScope.DataSource)
                      {
                        switch (parameter.Name.ToLowerInvariant())
                        {
                          case "periodlast":
                            // Here FindHighPeriod gets only the year, so the new value and the
                            // upper bound of the range are both that year's highest period. The
                            // range starts at 0 and so does the default value.
                            parameter.Value = _main.Selection.Company.FindHighPeriod(_main.Selection.General.YearPeriodLast.Year).FinancialPeriod;
                            parameter.Default = new ParameterNumberDefault(0, 0, _main.Selection.Company.FindHighPeriod(_main.Selection.General.YearPeriodLast.Year).FinancialPeriod);
                            _main.Selection.General.YearPeriodLast.Period = _main.Selection.Company.FindHighPeriod(_main.Selection.General.YearPeriodLast.Year).FinancialPeriod;
                            this.RefreshControl(control, parameter);
                            break;
                        }
                      }
                    }
                  }
                }
                OblaNix.ShowWarning(String.Format("The current maximum financial period can not be extracted.\r\nThe financial periods that can be extracted are 0 through {0}.", _main.Selection.Company.FindHighPeriod(_main.Selection.General.YearPeriodLast.Year).FinancialPeriod), null, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
              }
              catch (Exception)
              {
                OblaNix.ShowWarning(String.Format("The current maximum financial period can not be extracted.\r\nThe financial periods that can be extracted are 0 through {0}.", _main.Selection.Company.FindHighPeriod(_main.Selection.General.YearPeriodLast.Year).FinancialPeriod), null, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
              }
            }
          }
        }
      }
      // Reached whenever no check above returned, including after a repair warning.
      base.OnNextClick(sender, eventArgs);
    }

    public override void OnPreviousClick(object sender, EventArgs eventArgs)
    {
      // when no data was extracted then reset the FY parameters to default values
      foreach (FormWizardBase wizard in _formList)
      {
        // For the company group only, two negative financial years are reset to 0 on the way back.
        // The no-periods test in OnNextClick needs both below zero, so it does not fire again on
        // the same state.
        if ((wizard.Name.ToLowerInvariant() == "formdatasourceparameters") && (_parameterGroup.ToLowerInvariant() == "company"))
        {
          if ((_main.Company.HighFinancialYear < 0) && (_main.Company.LowFinancialYear < 0))
          {
            _main.Company.HighFinancialYear = 0;
            _main.Company.LowFinancialYear = 0;
          }
        }
      }
      base.OnPreviousClick(sender, eventArgs);
    }

    /// <summary>
    /// Update controls' values to match current administration.
    /// </summary>
    public void UpdateDataSourceParameters()
    {
      // Sets year, period and date parameters to the company's actual financial year. Nothing
      // happens when the selection has no company or the company's period list is null.
      Period lowp = Period.Empty;
      Period highp = Period.Empty;
      foreach (FormWizardBase wizard in _formList)
      {
        if ((wizard.Name.ToLowerInvariant() == "formdatasourceparameters") && (this._main.Selection.Company != null) && (this._main.Selection.Company.Periods != null))
        {
          foreach (Control control in this.EnumerateControls())
          {
            IParameter parameter = control.Tag as IParameter;
            if (parameter != null && parameter.Scope == ParameterScope.DataSource)
              switch (parameter.Name.ToLowerInvariant())
              {
                case "yearfirst":
                    // The year becomes ActualFinancialYear, with a range of the company's lowest
                    // through highest financial year.
                    parameter.Value = this._main.Selection.Company.ActualFinancialYear;
                    parameter.Default = new ParameterNumberDefault(_main.Selection.Company.ActualFinancialYear, _main.Selection.Company.LowFinancialYear, _main.Selection.Company.HighFinancialYear);
                    this.RefreshControl(control, parameter);
                    break;
                case "dateopenbal":
                    // The opening balance date is the begin date of the lowest period of the
                    // actual year; dateapar below gets the end date of its highest period.
                    lowp = this._main.Selection.Company.FindLowPeriod(_main.Selection.Company.ActualFinancialYear);
                    parameter.Value = lowp.DateBegin;
                    this.RefreshControl(control, parameter);
                    break;
                case "dateapar":
                    highp = this._main.Selection.Company.FindHighPeriod(_main.Selection.Company.ActualFinancialYear);
                    parameter.Value = highp.DateEnd;
                    this.RefreshControl(control, parameter);
                    break;
                case "periodlast":
                    highp = this._main.Selection.Company.FindHighPeriod(_main.Selection.Company.ActualFinancialYear);
                    // periodlast defaults to the highest period and may range from 0 up to it;
                    // periodfirst below is reset to 0 over the same range.
                    parameter.Value = highp.FinancialPeriod;
                    parameter.Default = new ParameterNumberDefault(highp.FinancialPeriod, 0, highp.FinancialPeriod);
                    this.RefreshControl(control, parameter);
                    break;
                case "periodfirst":
                    lowp = this._main.Selection.Company.FindLowPeriod(_main.Selection.Company.ActualFinancialYear);
                    highp = this._main.Selection.Company.FindHighPeriod(_main.Selection.Company.ActualFinancialYear);
                    parameter.Value = 0;
                    parameter.Default = new ParameterNumberDefault(0, 0, highp.FinancialPeriod);
                    this.RefreshControl(control, parameter);
                    break;
              }
          }
        }
      }
    }

    public void OnViewColumnChanged(object sender, EventArgs args)
    {
      // Makes a grid column passed as sender read-only and unfocusable, so the grid can only be
      // used to pick rows.
      GridColumn column = sender as GridColumn;
      if (column != null)
      {
        column.OptionsColumn.AllowEdit = false;
        column.OptionsColumn.AllowFocus = false;
      }
    }

    /// <summary>
    /// Pushes a parameter into its editor according to ParameterType. Each branch acts only when
    /// the control is the expected editor class and otherwise leaves it untouched. Local types
    /// refresh the parameter with a null connection, while grid and lookup types refresh against
    /// the application connection and are skipped when that connection is empty. Only
    /// ConnectorException is caught and reported, and the control itself is returned.
    /// </summary>
    public Control RefreshControl(Control baseControl, IParameter parameter)
    {
      // update control
      try
      {
        switch (parameter.Type)
        {
          case ParameterType.Text:
          case ParameterType.Password:
            TextEdit textEdit = baseControl as TextEdit;
            if (textEdit != null)
            {
              // Text and password values are shown as their value string; a password also gets '*'
              // as its mask character.
              parameter.Refresh(null); // textbox: no connection required
              textEdit.Text = parameter.ValueString;
              if (parameter.Type == ParameterType.Password)
              {
                textEdit.Properties.PasswordChar = '*';
              }
            }
            break;

          case ParameterType.Select:
          case ParameterType.SelectIndex:
            ComboBoxEdit combobox = baseControl as ComboBoxEdit;
            if (combobox != null)
            {
              parameter.Refresh(null);
              // Typing is disabled, so only listed items can be chosen. Default must be an
              // IList<string> of items and Value a boxed int index, which matches what ToValue
              // returns for these types.
              combobox.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
              combobox.Properties.Items.Clear();
              foreach (string s in (IList<string>)parameter.Default)
              {
                combobox.Properties.Items.Add(s);
              }
              combobox.SelectedIndex = (int)parameter.Value;
            }

            break;

          case ParameterType.Number:
            SpinEdit spinEdit = baseControl as SpinEdit;
            if (spinEdit != null)
            {
              parameter.Refresh(null); // no connection required
              if (parameter.Default is ParameterNumberDefault)
              {
                ParameterNumberDefault def = (ParameterNumberDefault)parameter.Default;
                // ignoreEvents brackets setting the range and value, because those assignments
                // raise change events that would re-enter CheckControlDependencies. When Default
                // is not a ParameterNumberDefault, the editor's range and value are left as they
                // are.
                this.ignoreEvents = true;
                spinEdit.Properties.MinValue = (decimal)def.Minimum;
                spinEdit.Properties.MaxValue = (decimal)def.Maximum;
                spinEdit.Value = Convert.ToInt32(parameter.Value);
                this.ignoreEvents = false;
                // The "d" mask with IsFloatValue false limits the editor to whole numbers.
                spinEdit.Properties.EditMask = "d";
                spinEdit.Properties.IsFloatValue = false;
              }
              spinEdit.Refresh();
            }
            break;

          case ParameterType.Boolean:
            CheckEdit checkEdit = baseControl as CheckEdit;
            if (checkEdit != null)
            {
              parameter.Refresh(null); // checkbox: no connection required
              string value = parameter.ValueString;

              // An empty value counts as unchecked. Any other text goes through bool.Parse, which
              // accepts only True or False in any casing and otherwise throws FormatException; the
              // handler below does not catch that exception.
              if (string.IsNullOrEmpty(value))
              {
                value = "False";
              }
              this.ignoreEvents = true;
              checkEdit.Checked = bool.Parse(value);
              checkEdit.Text = string.Empty;
              this.ignoreEvents = false;
              checkEdit.Refresh();
            }
            break;

          case ParameterType.Date:
            DateEdit dateEdit = baseControl as DateEdit;
            if (dateEdit != null)
            {
              parameter.Refresh(null); // datepicker: no connection required
              this.ignoreEvents = true;
              // Value must already hold a DateTime, because this cast unboxes it.
              dateEdit.DateTime = (DateTime)parameter.Value;
              this.ignoreEvents = false;
              dateEdit.Refresh();
            }
            break;

          case ParameterType.FileName:
          case ParameterType.Directory:
          case ParameterType.Country:
          case ParameterType.Link:
            ButtonEdit buttonEdit = baseControl as ButtonEdit;
            if (buttonEdit != null)
            {
              parameter.Refresh(null); // buttonedit: no connection required
              this.ignoreEvents = true;
              buttonEdit.Text = parameter.ValueString;
              this.ignoreEvents = false;
            }
            break;

          case ParameterType.ViewColumn:
          case ParameterType.DataSourceItem:
            GridControl gridControl = baseControl as GridControl;
            if (gridControl != null)
            {
              if (!((IEmpty)this._main.Connection).IsEmpty)
              {
                parameter.Refresh(this._main.Connection);
                gridControl.DataSource = parameter.Default;
                gridControl.RefreshDataSource();
                if (gridControl.MainView is GridView)
                {
                  GridView view = gridControl.MainView as GridView;
                  // A null Value focuses row 0; otherwise the row comes from IndexOf, and a
                  // negative result leaves focus and scrolling unchanged. The grid scrolls so the
                  // focused row sits five rows below the top where possible: index 8 gives
                  // TopRowIndex 3, while index 3 gives TopRowIndex 3.
                  int index = parameter.Value == null ? 0 : parameter.IndexOf(parameter.Value);
                  if (index >= 0)
                  {
                    if (index > 5)
                    {
                      view.TopRowIndex = index - 5;
                    }
                    else 
                    { 
                      view.TopRowIndex = index; 
                    }
                    view.FocusedRowHandle = index;
                  }
                  // The auto filter row and the filter editor are turned off, leaving the grid for
                  // row selection only.
                  view.OptionsView.ShowAutoFilterRow = false;
                  view.OptionsFilter.AllowFilterEditor = false;
                }             
              }
            }
            break;

          case ParameterType.DataSourceQuery:
            LookUpEdit lookUpEdit = baseControl as LookUpEdit;
            if (lookUpEdit != null)
            {
              if (!((IEmpty)this._main.Connection).IsEmpty)
              {
                parameter.Refresh(this._main.Connection);
                lookUpEdit.Properties.DataSource = parameter.Default;
                lookUpEdit.Properties.ShowHeader = false;
                // ForceInitialize comes before PopulateColumns so the columns are generated from
                // the new data source; the header row stays hidden.
                lookUpEdit.Properties.ForceInitialize();
                lookUpEdit.Properties.PopulateColumns();
                lookUpEdit.Refresh();
              }
            }
            break;

          // unknown types are already handled at specification level
          default:
            break;
        }
      }
      catch (ConnectorException e)
      {
        // A connector failure while refreshing is reported to the user, and the control is still
        // returned.
        OblaNix.ShowError(e.Message, e, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
      }
      return baseControl;
    }

    public override bool RefreshParameters()
    {
      // The dependency pass runs first as a non-leave pass. After it, the first control enumerated
      // receives focus once, and every parameter-tagged control is refreshed before the base class
      // refresh.
      this.CheckControlDependencies(false);
      bool ctrlFocus = false;
      foreach (Control control in this.EnumerateControls())
      {
        if (!ctrlFocus)
        {
          ctrlFocus = true;
          control.Select();
        }
        IParameter parameter = control.Tag as IParameter;
        if (parameter != null)
        {
          this.RefreshControl(control, parameter);
        }
      }
      return base.RefreshParameters();
    }

    /// <summary>
    /// Check the GUI control depences
    /// Example: controls depending on the value of other controls
    /// </summary>
    private void CheckControlDependencies(bool isLeave, object sender = null)
    {
      // One pass over every control in layout order. isLeave marks passes from focus loss or Next,
      // which clamp more eagerly than passes during typing. sender is recorded by name only when
      // it is a SpinEdit, and is used to skip the date range check after a year edit. focus and
      // yearSelected carry across iterations: the last grid seen decides focus, and once the year
      // spin sets yearSelected, later controls in the same pass see it too.
      string senderControl = String.Empty;
      bool focus = true;
      bool yearSelected = false;
      if (sender is SpinEdit)
      {
        senderControl = ((SpinEdit)sender).Name;
      }

      foreach (Control control in this.EnumerateControls())
      {
        if (control is CheckEdit)
        {
          CheckEdit check = (CheckEdit)control;
          // The check box's parameter Tag lists dependent control names separated by ';'. A
          // leading '~' inverts the link, so with "a;~b" a checked box enables a and disables b.
          // Each entry needs at least one character, because its first character is read directly.
          string dependencies = Convert.ToString(((IParameter)control.Tag).Tag);
          // The advanced-options check box edits the static wizard page list. When checked, it
          // inserts the advanced options page just before the destination page; when unchecked, it
          // removes that page from there. The page before the destination is read as a
          // FormDataSourceParameters, and the group-name test keeps repeated passes from inserting
          // or removing twice. The name is lower-cased before comparing, so the configured name
          // must be lower case to match.
          if (check.Name.ToLowerInvariant() == this._main.advancedOptionsControlName)
          {
            if (check.Checked)
            {
              if (this._main.advancedOptionsExist) // when the current package has the possibility for it
              {
                this._main.indexAdvancedOptionsForm = FormWizardBase._formList.IndexOf(this._main._formDestination);
                if ((FormWizardBase._formList[this._main.indexAdvancedOptionsForm - 1] as FormDataSourceParameters)._parameterGroup.ToLowerInvariant() != this._main.advancedOptionsGroupName)
                {
                  FormWizardBase._formList.Insert(this._main.indexAdvancedOptionsForm, this._main._formAdvancedOptions);
                }
              }
            }
            else
            {
              if (this._main.advancedOptionsExist) // when the current package has the possibility for it
              {
                this._main.indexAdvancedOptionsForm = FormWizardBase._formList.IndexOf(this._main._formDestination);
                if ((FormWizardBase._formList[this._main.indexAdvancedOptionsForm - 1] as FormDataSourceParameters)._parameterGroup.ToLowerInvariant() == this._main.advancedOptionsGroupName)
                {
                  FormWizardBase._formList.RemoveAt(this._main.indexAdvancedOptionsForm - 1);
                }              
              }
            }
          }

          if (!string.IsNullOrEmpty(dependencies))
          {
            string[] names = dependencies.Split(';');
            foreach (Control list in this.EnumerateControls())
            {
              foreach (string name in names)
              {
                string findName = name;
                bool isNot = false;
                if (findName[0] == '~')
                {
                  findName = findName.Substring(1);
                  isNot = true;
                }
                if (findName.Equals(list.Name, StringComparison.OrdinalIgnoreCase))
                {
                  list.Enabled = isNot ? !check.Checked : check.Checked;
                }
              }
            }
          }
        }
        if (control is SpinEdit)
        {
          bool fail = false;
          string warning = string.Empty;

          SpinEdit spinEdit = control as SpinEdit;
          IParameter parameter = (IParameter)control.Tag;
          // The spin's parameter Tag holds ';'-separated names of controls to refresh after this
          // value changes; the update block further down uses it.
          string update = Convert.ToString(parameter.Tag);

          // The range checks depend on whether a company is selected. With one, limits come from
          // the company's years; without one, they come from the editor's own MinValue and
          // MaxValue.
          if (this._main.Selection.Company != null)
          {
            decimal value = spinEdit.Value;
            switch (((Control)spinEdit).Name.ToLowerInvariant())
            {
              case "yearfirst":
                int max = ((ParameterNumberDefault)parameter.Default).Maximum;
                int HighFinancialYear = this._main.Selection.Company.HighFinancialYear;
                // The upper limit is the company's highest year when that is non-zero and below
                // the parameter maximum, else the maximum. For example, maximum 2030 and
                // HighFinancialYear 2022 give 2022, while HighFinancialYear 0 gives 2030. The
                // lower limit works the same way from below.
                int highYear = (HighFinancialYear < max && HighFinancialYear != 0) ? HighFinancialYear : max;

                int min = ((ParameterNumberDefault)parameter.Default).Minimum;
                int LowFinancialYear = this._main.Selection.Company.LowFinancialYear;
                int lowYear = (LowFinancialYear > min && LowFinancialYear != 0) ? LowFinancialYear : min;

                // 0 snaps to the lower limit, and anything above the upper limit snaps to it. A
                // value below the lower limit is raised only once it has four or more characters
                // or focus is leaving, so typing "20" on the way to a four-digit year is not
                // overwritten.
                if (value == 0)
                {
                  value = lowYear;
                }
                else if (Convert.ToInt32(value) > highYear)
                {
                  value = highYear;
                }
                else if (Convert.ToInt32(value) < lowYear && (value.ToString().Length >= 4 | isLeave))
                {
                  value = lowYear;
                }

                // A change counts as a year selection only when the value differs from the stored
                // one and has at least four characters. That sets yearSelected, which drives the
                // date and period updates below.
                if (parameter.ValueString != value.ToString() && value.ToString().Length >= 4) // value is refreshed while typing...          
                {
                  yearSelected = true;
                  // The clamped value is stored, so an out-of-range entry never reaches the
                  // selection.
                  this._main.Selection.General.YearPeriodFirst.Year = (int)value;
                  this._main.Selection.General.YearPeriodLast.Year = (int)value;
                }
                // A clamp prepares MSG_ILLEGAL_VALUE with the typed value and the limits. The
                // parameter keeps the clamped value and gets a range narrowed to the company's
                // years where those are positive and tighter.
                if (value != spinEdit.Value)
                {
                  warning = String.Format(Resources.MSG_ILLEGAL_VALUE, parameter.DisplayName, spinEdit.Value, lowYear, highYear);
                  fail = true;
                }
                parameter.Value = value;
                parameter.Default = new ParameterNumberDefault((int)value, (this._main.Selection.Company.LowFinancialYear > 0 && this._main.Selection.Company.LowFinancialYear > lowYear) ? this._main.Selection.Company.LowFinancialYear : lowYear, (this._main.Selection.Company.HighFinancialYear > 0 &&  this._main.Selection.Company.HighFinancialYear < highYear) ? this._main.Selection.Company.HighFinancialYear : highYear);
                this.RefreshControl(spinEdit, parameter);
                break;

              case "periodfirst":
                // An out-of-range first period resets the parameter to the editor's minimum, and
                // an out-of-range last period resets it to the maximum. The selection's period is
                // written from the editor value in both cases.
                if (value < spinEdit.Properties.MinValue || value > spinEdit.Properties.MaxValue)
                {
                  warning = String.Format(Resources.MSG_ILLEGAL_VALUE, parameter.DisplayName, value, spinEdit.Properties.MinValue, spinEdit.Properties.MaxValue);
                  parameter.Value = (int)spinEdit.Properties.MinValue;
                  fail = true;
                }
                this._main.Selection.General.YearPeriodFirst.Period = (int)value;
                break;

              case "periodlast":
                if (value < spinEdit.Properties.MinValue || value > spinEdit.Properties.MaxValue)
                {
                  warning = String.Format(Resources.MSG_ILLEGAL_VALUE, parameter.DisplayName, value, spinEdit.Properties.MinValue, spinEdit.Properties.MaxValue);
                  parameter.Value = (int)spinEdit.Properties.MaxValue;
                  fail = true;
                }
                this._main.Selection.General.YearPeriodLast.Period = (int)value;
                break;

              case "port":
              case "chunkrowscount":
              case "system": // AX 2009
                // Port, chunkrowscount and system are clamped at both ends of the editor's range.
                if (value < spinEdit.Properties.MinValue)
                {
                  warning = String.Format(Resources.MSG_ILLEGAL_VALUE, parameter.DisplayName, value, spinEdit.Properties.MinValue, spinEdit.Properties.MaxValue);
                  parameter.Value = (int)spinEdit.Properties.MinValue;
                  fail = true;
                }
                if (value > spinEdit.Properties.MaxValue)
                {
                  warning = String.Format(Resources.MSG_ILLEGAL_VALUE, parameter.DisplayName, value, spinEdit.Properties.MinValue, spinEdit.Properties.MaxValue);
                  parameter.Value = (int)spinEdit.Properties.MaxValue;
                  fail = true;
                }
                break;
            }
          }
          else
          {
            decimal value = spinEdit.Value;
            switch (((Control)spinEdit).Name.ToLowerInvariant())
            {
              case "yearfirst":
                // Without a company, the warning text is built up front but shown only if fail
                // gets set. A value below the minimum is corrected only when it has four
                // characters and the pass is not a leave; a value above the maximum is always
                // corrected.
                warning = String.Format(Resources.MSG_ILLEGAL_VALUE, parameter.DisplayName, value, spinEdit.Properties.MinValue, spinEdit.Properties.MaxValue);
                
                if (value < spinEdit.Properties.MinValue && value.ToString().Length >= 4 && !isLeave)
                {
                  parameter.Value = spinEdit.Properties.MinValue;
                  fail = true;
                }
                else if (value > spinEdit.Properties.MaxValue)
                {
                  parameter.Value = spinEdit.Properties.MaxValue;
                  fail = true;
                }
                break;

              case "port":
              case "system": // AX 2009
              case "client":
              case "chunkrowscount":
                string MinValue = spinEdit.Properties.MinValue.ToString();
                // "#,#" formats zero as an empty string, so a zero minimum keeps its plain "0". A
                // minimum of 1024 shows as "1,024", using the current culture's group separator.
                if (MinValue != "0")
                {
                  MinValue = spinEdit.Properties.MinValue.ToString("#,#");
                }
                warning = String.Format(Resources.MSG_ILLEGAL_VALUE, parameter.DisplayName, value.ToString("#,#"), MinValue, spinEdit.Properties.MaxValue.ToString("#,#"));
       
                // A value below the minimum is corrected only when it has at least as many
                // characters as the minimum and the pass is not a leave. For example, with minimum
                // 1000, typing "12" is left alone until a fourth digit is entered.
                if (value < spinEdit.Properties.MinValue)
                {
                  if(value.ToString().Length >= spinEdit.Properties.MinValue.ToString().Length && !isLeave)                                   
                  {
                    parameter.Value = (int)spinEdit.Properties.MinValue;
                    fail = true;
                  } 
                }
                if (value > spinEdit.Properties.MaxValue)
                {
                  parameter.Value = (int)spinEdit.Properties.MaxValue;
                  fail = true;
                }
                break;
            }
          }

          // Writes the corrected value back with events suppressed, then shows the prepared
          // warning.
          if (fail)
          {
            this.ignoreEvents = true;
            this.RefreshControl(spinEdit, parameter);
            this.ignoreEvents = false;
            OblaNix.ShowWarning(warning, null, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
          }

          // 2010 >> Year has been altered... the selecteable dates must be updated to match the new situation
          if (yearSelected && (int)spinEdit.Value > 0)
          {
            // After a year selection, date and period controls are reset to the new year.
            // yearSelected stays true for the rest of the pass, so this block also runs for later
            // spin edits. The name checks below make each case act only when the current spin is
            // yearfirst; otherwise the loop continues with the next name.
            this.ignoreEvents = true;
            string[] names = { "datefirst", "datelast", "dateapar", "dateopenbal", "periodfirst", "periodlast" };
            try
            {
              foreach (Control list in this.EnumerateControls())
              {
                foreach (string name in names)
                {
                  SpinEdit changedControl = list as SpinEdit;
                  DateEdit changedControlDate = list as DateEdit;
                  // Every enumerated control's Tag is cast to IParameter here. A control without
                  // one lands in the catch below, which reports the error and clears ignoreEvents.
                  IParameter changedControlParameter = (IParameter)list.Tag;

                  string findName = name.ToLowerInvariant();
                  if (findName.Equals(list.Name, StringComparison.OrdinalIgnoreCase))
                  {
                    if (this._main.Selection.Company != null)
                    {
                      // Lowp and Highp are the first and last periods of the new year. Date
                      // controls get their begin and end dates and are pushed into the selection
                      // with SetParameter.
                      Period Lowp = this._main.Selection.Company.FindLowPeriod((int)spinEdit.Value);
                      Period Highp = this._main.Selection.Company.FindHighPeriod((int)spinEdit.Value);
                      
                      switch (findName)
                      {
                        case "dateapar":
                          if (((Control)spinEdit).Name.ToLowerInvariant() == "yearfirst")
                          {
                            changedControlParameter.Value = Highp.DateEnd;
                            this.RefreshControl(changedControlDate, changedControlParameter);
                            this._main.Selection.General.SetParameter(changedControlParameter);
                          }
                          else
                          {
                            continue;
                          }
                          break;

                        case "dateopenbal":
                          if (((Control)spinEdit).Name.ToLowerInvariant() == "yearfirst")
                          {
                            changedControlParameter.Value = Lowp.DateBegin;
                            this.RefreshControl(changedControlDate, changedControlParameter);
                            this._main.Selection.General.SetParameter(changedControlParameter);
                          }
                          else 
                          {
                            continue;
                          }
                          break;

                        case "datefirst":
                          if (((Control)spinEdit).Name.ToLowerInvariant() == "yearfirst")
                          {
                            changedControlParameter.Value = Lowp.DateBegin;
                            this.RefreshControl(changedControlDate, changedControlParameter);
                            this._main.Selection.General.SetParameter(changedControlParameter);
                          }
                          else
                          {
                            continue;
                          }
                          break;

                        case "datelast":
                          if (((Control)spinEdit).Name.ToLowerInvariant() == "yearfirst")
                          {
                            changedControlParameter.Value = Highp.DateEnd;
                            this.RefreshControl(changedControlDate, changedControlParameter);
                            this._main.Selection.General.SetParameter(changedControlParameter);
                          }
                          else 
                          {
                            continue;
                          }
                          break;

                        case "periodfirst":
                          if (((Control)spinEdit).Name.ToLowerInvariant() == "yearfirst")
                          {
                            // periodfirst and periodlast take the minimum and maximum of their
                            // parameter's current range, and the selection's first and last
                            // periods follow.
                            changedControlParameter.Value = ((ParameterNumberDefault)changedControlParameter.Default).Minimum;
                            this.RefreshControl(changedControl, changedControlParameter);
                            this._main.Selection.General.YearPeriodFirst.Period = (int)changedControlParameter.Value;
                          }
                          else
                          {
                            continue;
                          }
                          break;

                        case "periodlast":
                          if (((Control)spinEdit).Name.ToLowerInvariant() == "yearfirst")
                          {
                            changedControlParameter.Value = ((ParameterNumberDefault)changedControlParameter.Default).Maximum;
                            this.RefreshControl(changedControl, changedControlParameter);
                            this._main.Selection.General.YearPeriodLast.Period = (int)changedControlParameter.Value;
                          }
                          else 
                          { 
                            continue; 
                          }
                          break;
                      }
                    }
                  }
                }
              }
              this.ignoreEvents = false;
            }
            catch (Exception ex)
            {
              OblaNix.ShowError(ex.Message, ex, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
              this.ignoreEvents = false;
           }
          }

          // 2010 >> the selecteable periods must be updated to match the new situation
          if (!string.IsNullOrEmpty(update))
          {
            // Refreshes the controls named in this spin's parameter Tag. A year change rebuilds
            // period ranges and dates from the new year's periods. A first or last period change
            // moves the linked dates to that period of the selection's first year.
            this.ignoreEvents = true;
            string[] names = update.Split(';');
            foreach (Control list in this.EnumerateControls())
            {
              foreach (string name in names)
              {
                SpinEdit changedSpin = list as SpinEdit;
                DateEdit changedDate = list as DateEdit;
                Period periodItem = Period.Empty;
                Period highedItem = Period.Empty;
                IParameter changedControlParameter = (IParameter)list.Tag;

                string findName = name.ToLowerInvariant();
                if (findName.Equals(list.Name, StringComparison.OrdinalIgnoreCase))
                {
                  if (this._main.Selection.Company != null)
                  {
                    switch (findName)
                    {
                      case "periodfirst":
                        if (((Control)spinEdit).Name.ToLowerInvariant() == "yearfirst")
                        {
                          highedItem = this._main.Selection.Company.FindHighPeriod((int)spinEdit.Value);
                          // Both period parameters get the range 0 through the new year's highest
                          // period but keep the editor's current value, which RefreshControl then
                          // places into the new range.
                          changedControlParameter.Default = new ParameterNumberDefault(0, 0, highedItem.FinancialPeriod);
                          changedControlParameter.Value = changedSpin.Value;
                          this.RefreshControl(changedSpin, changedControlParameter);
                        }
                        break;

                      case "periodlast":
                        if (((Control)spinEdit).Name.ToLowerInvariant() == "yearfirst")
                        {
                          highedItem = this._main.Selection.Company.FindHighPeriod((int)spinEdit.Value);
                          changedControlParameter.Default = new ParameterNumberDefault(highedItem.FinancialPeriod, 0, highedItem.FinancialPeriod);
                          changedControlParameter.Value = changedSpin.Value;
                          this.RefreshControl(changedSpin, changedControlParameter);
                        }

                        break;

                      case "dateapar":
                        if (((Control)spinEdit).Name.ToLowerInvariant() == "yearfirst")
                        {
                          highedItem = this._main.Selection.Company.FindHighPeriod((int)spinEdit.Value);
                          changedControlParameter.Value = highedItem.DateEnd;
                          this.RefreshControl(changedDate, changedControlParameter);
                        }

                        // A positive last period sets the date to that period's end within the
                        // selection's first year.
                        if (((Control)spinEdit).Name.ToLowerInvariant() == "periodlast" && (int)spinEdit.Value > 0)
                        {
                          periodItem = this._main.Selection.Company.GetPeriod(this._main.Selection.General.YearPeriodFirst.Year, (int)spinEdit.Value);
                          changedControlParameter.Value = periodItem.DateEnd;
                          this.RefreshControl(changedDate, changedControlParameter);
                        }
                        break;

                      case "dateopenbal":
                        if (((Control)spinEdit).Name.ToLowerInvariant() == "yearfirst")
                        {
                          periodItem = this._main.Selection.Company.FindLowPeriod((int)spinEdit.Value);
                          changedControlParameter.Value = periodItem.DateBegin;
                          this.RefreshControl(changedDate, changedControlParameter);
                        }

                        if (((Control)spinEdit).Name.ToLowerInvariant() == "periodfirst")
                        {
                          periodItem = this._main.Selection.Company.GetPeriod(this._main.Selection.General.YearPeriodFirst.Year, (int)spinEdit.Value);
                          changedControlParameter.Value = periodItem.DateBegin;
                          // The opening balance date is editable only when the first period is 0.
                          // For any other period it shows that period's begin date.
                          changedDate.Enabled = spinEdit.Value == 0;
                          this.RefreshControl(changedDate, changedControlParameter);
                        }
                        break;

                      case "datefirst":
                        if (((Control)spinEdit).Name.ToLowerInvariant() == "yearfirst")
                        {
                          periodItem = this._main.Selection.Company.FindLowPeriod((int)spinEdit.Value);
                          changedControlParameter.Value = periodItem.DateBegin;
                          this.RefreshControl(changedDate, changedControlParameter);
                        }

                        if (((Control)spinEdit).Name.ToLowerInvariant() == "periodfirst")
                        {
                          periodItem = this._main.Selection.Company.GetPeriod(this._main.Selection.General.YearPeriodFirst.Year, (int)spinEdit.Value);
                          changedControlParameter.Value = periodItem.DateBegin;
                          changedDate.Enabled = spinEdit.Value == 0;
                          this.RefreshControl(changedDate, changedControlParameter);
                        }
                        break;

                      case "datelast":
                        if (((Control)spinEdit).Name.ToLowerInvariant() == "yearfirst")
                        {
                          // A year change puts the highest period's end date into the last-date
                          // control, so the dates cover the whole year.
                          highedItem = this._main.Selection.Company.FindHighPeriod((int)spinEdit.Value);
                          changedControlParameter.Value = highedItem.DateEnd;
                          this.RefreshControl(changedDate, changedControlParameter);
                        }

                        if (((Control)spinEdit).Name.ToLowerInvariant() == "periodlast")
                        {
                          periodItem = this._main.Selection.Company.GetPeriod(this._main.Selection.General.YearPeriodFirst.Year, (int)spinEdit.Value);
                          // For a last-period change the last date is set to the period's end
                          // date, and is enabled only when the period value is 0.
                          changedControlParameter.Value = periodItem.DateEnd;
                          changedDate.Enabled = spinEdit.Value == 0;
                          this.RefreshControl(changedDate, changedControlParameter);
                        }
                        break;
                    }
                  }
                }
              }
            }
            this.ignoreEvents = false;
          }
        }
        if (control is DateEdit)
        {
          DateEdit dateEdit = control as DateEdit;
          IParameter parameter = (IParameter)control.Tag;
          bool changed = false;

          // The year is read from the selection's yearfirst parameter, not from a control. An
          // empty value counts as 0 and skips the check, while a non-numeric one makes int.Parse
          // throw.
          int value = string.IsNullOrEmpty(Parameter.Find(this._main.Selection.Parameters, "yearfirst").Value.ToString()) ? 0 : int.Parse(Convert.ToString(Parameter.Find(this._main.Selection.Parameters, "yearfirst").Value), CultureInfo.InvariantCulture);
          if (value > 0)
          {
            int min = ((ParameterNumberDefault)Parameter.Find(this._main.Selection.Parameters, "yearfirst").Default).Minimum;
            int max = ((ParameterNumberDefault)Parameter.Find(this._main.Selection.Parameters, "yearfirst").Default).Maximum;

            if (value >= min && value <= max)
            {
              // The range test is skipped in the pass raised by the year spin itself, whose update
              // block has just set the dates.
              if (senderControl != "yearfirst")
              {
                DateTime setmax = new DateTime(value, 12, 31);
                DateTime setmin = new DateTime(value, 1, 1);
                // The limits run from 1 January of the lowest year to 31 December of the year
                // after the highest. For example, a range of 2015 to 2022 allows dates through the
                // end of 2023.
                DateTime limitmax = new DateTime(max + 1, 12, 31);
                DateTime limitmin = new DateTime(min, 1, 1);
                string warning = string.Empty;

                // Names are matched exactly here, unlike the case-insensitive matches elsewhere.
                switch (((Control)dateEdit).Name)
                {
                  case "dateapar":
                    warning = String.Format(Resources.MSG_ILLEGAL_VALUE, parameter.DisplayName, dateEdit.DateTime.ToString("d"), limitmin.ToString("d"), limitmax.ToString("d"));
                    // A date above the limit is clamped to limitmax. A date below is clamped to
                    // limitmin only when its year is after 1900, so an empty or placeholder date
                    // is left as it is. An in-range date is stored into the selection.
                    if (dateEdit.DateTime > limitmax)
                    {
                      parameter.Value = limitmax;
                      // changed stays false in a pass where the year was just selected, so the
                      // clamp is kept without a refresh or warning.
                      changed = !yearSelected;
                    }
                    else if (dateEdit.DateTime < limitmin && dateEdit.DateTime.Year > 1900)
                    {
                      parameter.Value = limitmin;
                      changed = !yearSelected;
                    }
                    else
                    {
                      parameter.Value = dateEdit.DateTime;
                      this._main.Selection.General.SetParameter(parameter);
                    }
                    break;

                  case "dateopenbal":
                    warning = String.Format(Resources.MSG_ILLEGAL_VALUE, parameter.DisplayName, dateEdit.DateTime.ToString("d"), setmin.ToString("d"), setmax.ToString("d"));
                    // An out-of-range opening balance date goes back to 1 January of the selected
                    // year, not to the nearest limit.
                    if (dateEdit.DateTime > limitmax || (dateEdit.DateTime < limitmin && dateEdit.DateTime.Year > 1900))
                    {
                      parameter.Value = setmin;
                      changed = !yearSelected;
                    }
                    else
                    {
                      parameter.Value = dateEdit.DateTime;
                      this._main.Selection.General.SetParameter(parameter);
                    }
                    break;
                }

                if (changed)
                {
                  this.RefreshControl(dateEdit, parameter);
                  OblaNix.ShowWarning(warning, null, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
                }
              }
            }
          }
        }

        if (control is GridControl)
        {
          // A grid with no rows blocks Finish. Each grid overwrites focus, so with several grids
          // the last one enumerated decides.
          focus = ((GridView)((GridControl)control).MainView).RowCount == 0 ? false : true;
        }
        
        if (control is LookUpEdit)
        {
          LookUpEdit lu = control as LookUpEdit;
          IParameter parameter = (IParameter)((Control)lu).Tag;
          // The lookup's display text is taken as the value. changedValue is true only when an
          // earlier value existed and differs from it.
          object luValue = ToValue(parameter.Type, lu);

          if (luValue != null)
          {
            bool changedValue = (parameter.Value != null) && (!luValue.ToString().Equals(parameter.Value.ToString()));
            parameter.Value = luValue;
            string update = Convert.ToString(parameter.Tag);

            // Lookups named in the Tag are reloaded from the connection. After a real change, a
            // dependent lookup that holds a value is cleared together with its parameter, so no
            // stale choice remains; otherwise its stored value is put back as the selected text.
            // Names are matched case-sensitively, and break ends the control walk for that name.
            if (!string.IsNullOrEmpty(update))
            {
              string[] names = update.Split(';');
              foreach (string name in names)
              {
                foreach (Control list in EnumerateControls())
                {
                  if (list.Name.Equals(name))
                  {
                    IParameter listParameter = (IParameter)list.Tag;
                    listParameter.Refresh(this._main.Connection);
                    LookUpEdit listCombo = list as LookUpEdit;
                    if (listCombo != null && listParameter.Value != null)
                    {
                      if (changedValue && listCombo.EditValue != null)
                      {
                        listCombo.EditValue = null;
                        listParameter.Value = null;
                        break;
                      }
                      else
                      {
                        listCombo.SelectedText = listParameter.Value.ToString();
                        break;
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      // Finish is enabled only when no enabled required value is empty, yearfirst holds a valid
      // year, and the last grid checked has rows.
      this[ButtonIndex.Finish].Enabled = this.CountEmptyRequiredParameters() == 0 && !this.AnyIllegalParameter() && focus;
    }

    /// <summary>
    /// Perform the necessary actions after a control has changed its value.
    /// </summary>
    private void ControlChanged(object sender, EventArgs eventArgs)
    {
      // An edit clears earlier validation errors, then runs the dependency pass as a non-leave
      // pass.
      if (!ignoreEvents)
      {
        this._error_provider.ClearErrors();
        this.CheckControlDependencies(false, sender);
      }
    }

    /// <summary>
    /// Perform the necessary actions after a control has left its focus.
    /// </summary>
    private void ControlLeft(object sender, EventArgs eventArgs)
    {
      // Leaving a control runs the same pass with isLeave true, which applies the clamps that are
      // held back while typing.
      if (!ignoreEvents)
      {
        this._error_provider.ClearErrors();
        this.CheckControlDependencies(true, sender);
      }
    }

    /// <summary>
    /// Copy input controls' values to their parameters.
    /// </summary>
    private void CopyControls()
    {
      // Writes each tagged editor's current value, as read by ToValue, into its parameter; unknown
      // types write null.
      foreach (var item in this.EnumerateLayoutControlItems())
      {
        Control control = item.Control;
        if ((control.Tag != null) && (control.Tag is IParameter))
        {
          IParameter parameter = control.Tag as IParameter;
          object value = ToValue(parameter.Type, control);
          parameter.Value = value;
        }
      }
    }

    /// <summary>
    /// Calculate the number of empty requried parameters.
    /// </summary>
    /// <returns>The number of empty requried parameters.</returns>
    private int CountEmptyRequiredParameters()
    {
      // Counts only enabled controls, using cloned parameters that carry the editor values, so the
      // stored parameters are not changed. It also resets every enabled control's background to
      // white.
      int count = 0;
      foreach (var item in this.EnumerateLayoutControlItems())
      {
        if (item.Control.Enabled)
        {
          IParameter parameter = ToParameter(item);
          item.Control.BackColor = Color.White;

          if (!parameter.Optional && string.IsNullOrEmpty(parameter.ValueString))
          {
            // A required parameter whose Tag lists '|'-prefixed names is counted through those
            // alternatives instead of itself: each named control with an empty value adds one. For
            // example, Tag "|a;|b" adds 1 when a is empty and b filled, 2 when both are empty, and
            // 0 when both are filled. Entries without '|' are ignored here.
            string valid = Convert.ToString(((IParameter)item.Control.Tag).Tag);
            if (!string.IsNullOrEmpty(valid))
            {
              string[] names = valid.Split(';');
              int valItemCount = 0;
              foreach (var valItem in this.EnumerateLayoutControlItems())
              {
                foreach (string name in names)
                {
                  string finder = name;
                  if (finder[0] == '|')
                  {
                    finder = finder.Substring(1);
                    if (finder.Equals(valItem.Control.Name, StringComparison.OrdinalIgnoreCase))
                    {
                      IParameter valParameter = ToParameter(valItem);
                      if (string.IsNullOrEmpty(valParameter.ValueString))
                      {
                        valItemCount++;
                      }
                    }
                  }
                }
              }
              count += valItemCount;
            }
            else
            {
              // normal required control
              count++; 
            }
          }
        }
        
      }
      return count;
    }

    private bool AnyIllegalParameter()
    {
      foreach (var item in this.EnumerateLayoutControlItems())
      {
        // The stored parameter on the layout item is tested, not the clone built below from the
        // editor.
        IParameter tag = (IParameter)item.Tag;
        if (item.Control.Enabled)
        {
          IParameter parameter = ToParameter(item);
          item.Control.BackColor = Color.White;

          switch (parameter.Name.ToLowerInvariant())
          {
            case "yearfirst":
              try
              {
                // yearfirst is illegal when its stored value does not parse as an int or is not a
                // year DateTime accepts, 1 to 9999. For example, "", "0" or "10000" make this
                // method return true.
                new DateTime(int.Parse(tag.ValueString), 1, 1);

              }
              catch 
              { 
                return true; 
              }
              break;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Enumerate controls on the parameter layout group.
    /// </summary>
    /// <returns>IEnumerable collection.</returns>
    private IEnumerable<Control> EnumerateControls()
    {
      // Yields the control of each layout item, walking the layout tree again on every
      // enumeration.
      foreach (var item in this.EnumerateLayoutControlItems())
      {
        yield return item.Control;
      }
    }

    /// <summary>
    /// Enumerate the layout control items on the parameter layout group.
    /// </summary>
    /// <returns>IEnumerable collection.</returns>
    private IEnumerable<LayoutControlItem> EnumerateLayoutControlItems()
    {
      // Starts the recursive walk at the page's root group.
      return EnumerateLayoutControlItems(this._parameter_layout_group.Items);
    }

    private void SelectFileName(object sender, ButtonPressedEventArgs eventArgs)
    {
      using (OpenFileDialog openFileDialog = new OpenFileDialog())
      {
        ButtonEdit buttonEdit = sender as ButtonEdit;
        if (buttonEdit == null)
        {
          throw new ArgumentException("unknown sender object: expected ButtonEdit");
        }

        // The Tag must be the concrete Parameter class and its Default a ParameterFileName;
        // otherwise ArgumentException is thrown before the dialog opens.
        TALDAVIA.DC.Parameter parameter = buttonEdit.Tag as Parameter;
        if (parameter == null)
        {
          throw new ArgumentException("unknown sender object: expected TALDAVIA.DC.IParameter");
        }

        ParameterFileName parameterFileName = parameter.Default as ParameterFileName;
        if (parameterFileName == null)
        {
          throw new ArgumentException("unknown sender object: expected TALDAVIA.DC.ParameterFileName");
        }
        openFileDialog.FileName = parameterFileName.FileName;
        openFileDialog.Filter = parameterFileName.Filter;
        openFileDialog.FilterIndex = parameterFileName.FilterIndex;

        string selectedPath = buttonEdit.Text;
        // The starting folder is the current text or, if that is empty, the user's documents
        // folder. Trailing path segments are dropped until an existing directory remains, so
        // C:\data\old\file.csv becomes C:\data if that exists. When no backslash is left,
        // Substring(0, -1) throws and the catch falls back to the documents folder.
        if (selectedPath.Length == 0)
        {
          selectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
        try
        {
          while (!Directory.Exists(selectedPath))
          {
            selectedPath = selectedPath.Substring(0, selectedPath.LastIndexOf("\\"));
          }
        }
        catch
        {
          selectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        openFileDialog.InitialDirectory = selectedPath;
        openFileDialog.ReadOnlyChecked = parameterFileName.ReadOnlyChecked;
        openFileDialog.RestoreDirectory = parameterFileName.RestoreDirectory;
        openFileDialog.ShowReadOnly = parameterFileName.ShowReadOnly;
        openFileDialog.Title = parameterFileName.Title;
        openFileDialog.ValidateNames = parameterFileName.ValidateNames;

        if (openFileDialog.ShowDialog() == DialogResult.OK)
        {
          // Only a confirmed dialog writes the chosen file to both the parameter and the editor
          // text.
          parameter.Value = openFileDialog.FileName;
          buttonEdit.Text = openFileDialog.FileName;
        }
      }
    }

    /// <summary>
    /// Method invoked when user clicks directory selection button.
    /// </summary>
    private void SelectDirectory(object sender, ButtonPressedEventArgs eventArgs)
    {
      using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
      {
        ButtonEdit buttonEdit = sender as ButtonEdit;
        if (buttonEdit == null)
        {
          throw new ArgumentException("unknown sender object: expected ButtonEdit");
        }

        TALDAVIA.DC.Parameter parameter = buttonEdit.Tag as Parameter;
        if (parameter == null)
        {
          throw new ArgumentException("unknown sender object: expected TALDAVIA.DC.IParameter");
        }

        ParameterFileName directory = parameter.Default as ParameterFileName;
        if (directory == null)
        {
          throw new ArgumentException("unknown sender object: expected TALDAVIA.DC.ParameterFileName");
        }

        folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
        // A non-empty InitialDirectory from the parameter's default is used as it is. Only when it
        // is empty does the editor text, trimmed to an existing folder as in SelectFileName, or
        // else the documents folder, apply.
        string selectedPath = directory.InitialDirectory;
        if (selectedPath.Length == 0)
        {
          selectedPath = buttonEdit.Text;
          if (selectedPath.Length == 0)
          {
            selectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
          }
          try
          {
            while (!Directory.Exists(selectedPath))
            {
              selectedPath = selectedPath.Substring(0, selectedPath.LastIndexOf("\\"));
            }
          }
          catch
          {
            selectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
          }
        }
        folderBrowserDialog.SelectedPath = selectedPath;

        folderBrowserDialog.ShowNewFolderButton = false;
        folderBrowserDialog.Description = "Select the folder.";

        if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
        {
          parameter.Value = folderBrowserDialog.SelectedPath;
          buttonEdit.Text = folderBrowserDialog.SelectedPath;
        }
      }
    }

    /// <summary>
    /// Method invoked when user clicks database selection button.
    /// </summary>
    private void SelectSQLDatabase(object sender, ButtonPressedEventArgs eventArgs)
    {
      // Placeholder controls keep the checks below working when a named control is absent, giving
      // empty text instead of null. Names are matched case-sensitively, and without an
      // integratedsecurity check box, integrated security is assumed.
      Control server = new Control();
      Control database = new Control();
      Control username = new Control();
      Control password = new Control();
      bool integratedsecurity = true;

      foreach (Control list in this.EnumerateControls())
      {
        switch (list.Name)
        {
          case "database": database = list; break;
          case "server": server = list; break;
          case "integratedsecurity": integratedsecurity = ((CheckEdit)list).Checked; break;
          case "username": username = list; break;
          case "password": password = list; break;
        }
      }

      // A server is always required, but a user name only without integrated security; the
      // password may stay empty.
      if (string.IsNullOrEmpty(server.Text))
      {
        OblaNix.ShowInfo("Please specify a database server.", null, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
        server.Select();
        return;
      }

      if (!integratedsecurity && string.IsNullOrEmpty(username.Text))
      {
        OblaNix.ShowInfo("Please specify a user name.", null, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
        username.Select();
        return;
      }

      // validate credentials
      var connection = new SqlConnectionStringBuilder
      {
        ConnectTimeout = 1,
        DataSource = server.Text,
        IntegratedSecurity = integratedsecurity
      };
      // The one-second ConnectTimeout keeps the database list from waiting long on an unreachable
      // server. Explicit credentials are added only for SQL authentication.
      if (!integratedsecurity)
      {
        connection.UserID = username.Text;
        connection.Password = password.Text;
      }

      // The chosen database name goes into the database control only when the dialog returns OK.
      using (FormSQLDatabase sqlform = new FormSQLDatabase(connection.ConnectionString))
      {
        sqlform.Initialize();

        if (sqlform.ShowDialog() == DialogResult.OK)
        {
          database.Text = sqlform.SelectedDatabase;
        }
      }
    }

    /// <summary>
    /// Method invoked when user clicks server selection button.
    /// </summary>
    private void SelectSQLServer(object sender, ButtonPressedEventArgs eventArgs)
    {
      Control server = null;
      Control database = null;
      foreach (Control list in this.EnumerateControls())
      {
        switch (list.Name)
        {
          case "server": server = list; break;
          case "database": database = list; break;
        }
      }

      // Nothing happens without a server control. After a confirmed choice, the database text is
      // cleared when the new server differs from the old one ignoring case, since the old database
      // name belonged to the previous server.
      if (server != null)
      {
        using (FormSQLServer sqlform = new FormSQLServer())
        {
          sqlform.Initialize();

          if (sqlform.ShowDialog() == DialogResult.OK)
          {
            string tmp = server.Text;
            server.Text = sqlform.SelectedServer;

            // when in other server -> reset database value
            if (!tmp.Equals(sqlform.SelectedServer, StringComparison.OrdinalIgnoreCase) && database != null)
            {
              database.Text = string.Empty;
            }
          }
        }
      }
    }

    /// <summary>
    /// Validate the input controls' values.
    /// </summary>
    private bool ValidateControls()
    {
      // Checks tagged controls in layout order with the application's Validate and stops at the
      // first failure, marking that control with the error provider and focusing it. An empty
      // description becomes "Invalid input.".
      foreach (var item in this.EnumerateLayoutControlItems())
      {
        Control control = item.Control;
        if ((control.Tag != null) && (control.Tag is IParameter))
        {
          IParameter parameter = (IParameter)control.Tag;
          string name = parameter.Name;
          object value = ToValue(parameter.Type, control);
          string description = string.Empty;
          if (!this._main.Validate(name, value, ref description))
          {
            if (string.IsNullOrEmpty(description))
            {
              description = "Invalid input.";
            }
            this._error_provider.SetError(control, description);
            control.Focus();
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Depth-first walk: a control item is yielded where it appears, and a nested group's items are
    /// yielded in place before the walk moves on to the next sibling.
    /// </summary>
    private static IEnumerable<LayoutControlItem> EnumerateLayoutControlItems(LayoutGroupItemCollection collection)
    {
      foreach (object item in collection)
      {
        if (item is LayoutControlItem)
        {
          yield return item as LayoutControlItem;
        }
        if (item is LayoutGroup)
        {
          foreach (LayoutControlItem layoutControlItem in EnumerateLayoutControlItems((item as LayoutGroup).Items))
          {
            yield return layoutControlItem;
          }
        }
      }
      yield break;
    }
    
    private static IParameter ToParameter(LayoutControlItem item)
    {
      // Works on a clone so the stored parameter is left untouched. A null editor value, as for
      // unknown types, keeps the clone's stored value.
      IParameter parameter = ((IParameter)item.Tag).Clone();
      object value = ToValue(parameter.Type, item.Control);
      if (value != null)
      {
        parameter.Value = value;
      }
      return parameter;
    }

    private static object ToValue(ParameterType type, Control item)
    {
      // Maps an editor to a value by parameter type. Each cast throws InvalidCastException if the
      // control is not the editor its type implies.
      switch (type)
      {
        case ParameterType.Text:
        case ParameterType.Password:
        case ParameterType.FileName:
        case ParameterType.Directory:
        case ParameterType.Country:
        case ParameterType.Link:
          return item.Text;

        case ParameterType.Select:
        case ParameterType.SelectIndex: 
          ComboBoxEdit combobox = (ComboBoxEdit)item;
          // Select types return the index, matching RefreshControl, which sets SelectedIndex from
          // Value.
          return combobox.SelectedIndex; //// combobox.Properties.Items[combobox.SelectedIndex] gives back the visible text in designer

        case ParameterType.Number: 
          // Number values come back as decimal, not int.
          return ((SpinEdit)item).Value;

        case ParameterType.Date:
          return ((DateEdit)item).DateTime;

        case ParameterType.Boolean:
          return ((CheckEdit)item).Checked;

        case ParameterType.ViewColumn:
        case ParameterType.DataSourceItem:
          ColumnView column = (ColumnView)(((GridControl)item).MainView);
          // Grid types return the object behind the focused row.
          return column.GetRow(column.FocusedRowHandle);

        case ParameterType.DataSourceQuery:
          LookUpEdit lookUpEdit = (LookUpEdit)item;
          // Lookup types return the display text, which CheckControlDependencies also compares to
          // detect a changed choice.
          return lookUpEdit.Text;

        // unknown types are already handled at specification level 
        default: 
          return null;
      }
    }

    protected override void Dispose(bool disposing)
    {
      // Disposes the designer container, which owns the error provider.
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds only the empty layout control with its root group and the error provider; no
    /// parameter editors are created here. BeginInit and EndInit wrap the setup so the components
    /// apply their settings together.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this._parameter_layout = new LayoutControl();
      this._parameter_layout_group = new LayoutControlGroup();
      this._error_provider = new DXErrorProvider(this.components);
      ((ISupportInitialize)(this._parameter_layout)).BeginInit();
      ((ISupportInitialize)(this._parameter_layout_group)).BeginInit();
      ((ISupportInitialize)(this._error_provider)).BeginInit();
      this.SuspendLayout();
      // 
      // _parameter_layout
      // 
      this._parameter_layout.AllowCustomizationMenu = false;
      this._parameter_layout.Location = new Point(8, 117);
      this._parameter_layout.Name = "_parameter_layout";
      this._parameter_layout.Root = this._parameter_layout_group;
      this._parameter_layout.Size = new Size(620, 288);
      this._parameter_layout.TabIndex = 5;
      // 
      // _parameter_layout_group
      // 
      this._parameter_layout_group.AppearanceGroup.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
      this._parameter_layout_group.AppearanceGroup.Options.UseFont = true;
      this._parameter_layout_group.CustomizationFormText = "Data source parameters";
      this._parameter_layout_group.Location = new Point(0, 0);
      this._parameter_layout_group.Name = "mParameterLayoutGroup";
      this._parameter_layout_group.Padding = new DevExpress.XtraLayout.Utils.Padding(4, 4, 4, 4);
      this._parameter_layout_group.Size = new Size(620, 288);
      this._parameter_layout_group.Text = "Data source parameters";
      // 
      // _error_provider
      // 
      this._error_provider.ContainerControl = this;
      // 
      // FormDataSourceParameters
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(634, 455);
      this.Controls.Add(this._parameter_layout);
      this.Name = "FormDataSourceParameters";
      this.Controls.SetChildIndex(this._parameter_layout, 0);
      ((ISupportInitialize)(this._parameter_layout)).EndInit();
      ((ISupportInitialize)(this._parameter_layout_group)).EndInit();
      ((ISupportInitialize)(this._error_provider)).EndInit();
      this.ResumeLayout(false);
    }
  }
}
