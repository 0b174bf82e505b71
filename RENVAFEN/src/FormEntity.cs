namespace RENVAFEN
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  using DevExpress.XtraEditors;
  using TALDAVIA.DC;
  using global::RENVAFEN.GUI;

  /// <summary>
  /// Wizard page to choose the entities to extract: one check box per entity, enabled where the
  /// connector supports it.
  /// </summary>
  public class FormEntity : FormWizardBase
  {
    private static readonly EntitySelectionFlags[] _entities =
    {
      EntitySelectionFlags.LedgerAccounts,
      EntitySelectionFlags.Journals,
      EntitySelectionFlags.JournalEntries,
      EntitySelectionFlags.JournalEntryDimensions,
      EntitySelectionFlags.TaxCodes,
      EntitySelectionFlags.Periods,
      EntitySelectionFlags.UserNames,
      EntitySelectionFlags.Debtors,
      EntitySelectionFlags.DebtorEntries,
      EntitySelectionFlags.AccountsReceivable,
      EntitySelectionFlags.Creditors,
      EntitySelectionFlags.CreditorEntries,
      EntitySelectionFlags.AccountsPayable,
      EntitySelectionFlags.UserGroupNames
    };

    private static readonly string[] _names =
    {
      "Ledger accounts",
      "Journals",
      "Journal entries",
      "Journal entry dimensions",
      "Tax codes",
      "Periods",
      "Users",
      "Debtors",
      "Debtor entries",
      "Accounts receivable",
      "Creditors",
      "Creditor entries",
      "Accounts payable",
      "User groups"
    };

    private readonly RENVAFEN _main;
    private readonly CheckEdit[] _checks = new CheckEdit[_entities.Length];

    public FormEntity(RENVAFEN main)
    {
      this._main = main;
      this.InitializeComponent();
      this.Header = "Choose the data to extract";
      this.Tag = main.Connector.HelpName + ";entities";
      this.EnableCheckMarks();
      this.SetCheckMarks();
    }

    /// <summary>
    /// Enable the check box of each entity the connector supports.
    /// </summary>
    public void EnableCheckMarks()
    {
      EntitySelectionFlags supported = this._main.Connector.SupportedEntities;
      for (int i = 0; i < _entities.Length; i++)
      {
        this._checks[i].Enabled = (supported & _entities[i]) == _entities[i];
      }
    }

    /// <summary>
    /// Check the enabled boxes of the entities in the application's entity set.
    /// </summary>
    public void SetCheckMarks()
    {
      for (int i = 0; i < _entities.Length; i++)
      {
        this._checks[i].Checked = this._checks[i].Enabled && (this._main.Entities & _entities[i]) == _entities[i];
      }
    }

    public override void OnNextClick(object sender, EventArgs eventArgs)
    {
      EntitySelectionFlags entities = 0;
      for (int i = 0; i < _entities.Length; i++)
      {
        if (this._checks[i].Enabled && this._checks[i].Checked)
        {
          entities |= _entities[i];
        }
      }
      this._main.Entities = entities;
      if (!this._main.Selection.IsEmpty)
      {
        this._main.Selection.Entities = entities;
      }
      base.OnNextClick(sender, eventArgs);
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      for (int i = 0; i < _entities.Length; i++)
      {
        CheckEdit check = new CheckEdit();
        check.Location = new Point(16 + (i / 7) * 310, 121 + (i % 7) * 28);
        check.Name = "_check" + i;
        check.Size = new Size(300, 24);
        check.TabIndex = 5 + i;
        check.Text = _names[i];
        this._checks[i] = check;
        this.Controls.Add(check);
      }
      // 
      // FormEntity
      // 
      this.ClientSize = new Size(634, 455);
      this.Name = "FormEntity";
      this.Text = "RENVAFEN";
      this.ResumeLayout(false);
    }
  }
}
