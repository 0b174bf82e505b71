using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace RENVAFEN.GUI
{
	/// <summary>
	/// A page of the wizard: a header on top and the Previous, Next, Finish and Cancel buttons at the
	/// bottom. The wizard's pages are kept in _formList in their order; Next and Previous show the
	/// next or previous page whose DisplayForm() is true in the place of this one.
	/// </summary>
	public class FormWizardBase : FormBase
	{
		public enum ButtonIndex
		{
			Previous,
			Next,
			Finish,
			Cancel
		}

		public static List<FormWizardBase> _formList = new List<FormWizardBase>();

		private Panel _headerPanel;

		private Label _headerLabel;

		private SimpleButton _buttonPrevious;

		private SimpleButton _buttonNext;

		private SimpleButton _buttonFinish;

		private SimpleButton _buttonCancel;

		public FormWizardBase()
		{
			InitializeComponent();
		}

		public string Header
		{
			get { return _headerLabel.Text; }
			set { _headerLabel.Text = value; }
		}

		public SimpleButton this[ButtonIndex index]
		{
			get
			{
				switch (index)
				{
				case ButtonIndex.Previous:
					return _buttonPrevious;
				case ButtonIndex.Next:
					return _buttonNext;
				case ButtonIndex.Finish:
					return _buttonFinish;
				default:
					return _buttonCancel;
				}
			}
		}

		/// <summary>
		/// Whether the page is shown; Next and Previous pass over a page that returns false.
		/// </summary>
		public virtual bool DisplayForm()
		{
			return true;
		}

		public virtual void OnNextClick(object sender, EventArgs eventArgs)
		{
			ShowPage(FindPage(1));
		}

		public virtual void OnPreviousClick(object sender, EventArgs eventArgs)
		{
			ShowPage(FindPage(-1));
		}

		/// <summary>
		/// Goes on page by page, as Next does on each page, up to the last page; it stops on a page
		/// whose Next does not move on.
		/// </summary>
		public virtual void OnFinishClick(object sender, EventArgs eventArgs)
		{
			FormWizardBase page = this;
			while (true)
			{
				page.OnNextClick(sender, eventArgs);
				FormWizardBase shown = _formList.Find(form => form.Visible);
				if (shown == null || shown == page)
				{
					break;
				}
				page = shown;
			}
		}

		/// <summary>
		/// Closes every page of the wizard.
		/// </summary>
		public virtual void OnCancelClick(object sender, EventArgs eventArgs)
		{
			foreach (FormWizardBase page in _formList.ToArray())
			{
				page.Close();
			}
			Close();
		}

		private FormWizardBase FindPage(int step)
		{
			for (int i = _formList.IndexOf(this) + step; i >= 0 && i < _formList.Count; i += step)
			{
				if (_formList[i].DisplayForm())
				{
					return _formList[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Refreshes the page and shows it where this page is, hiding this one.
		/// </summary>
		private void ShowPage(FormWizardBase page)
		{
			if (page == null || page == this || !page.RefreshParameters())
			{
				return;
			}
			page.StartPosition = FormStartPosition.Manual;
			page.Location = Location;
			page.Show();
			Hide();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			if (Visible)
			{
				int index = _formList.IndexOf(this);
				_buttonPrevious.Enabled = index > 0;
				_buttonNext.Enabled = index >= 0 && index < _formList.Count - 1;
			}
			base.OnVisibleChanged(e);
		}

		private void InitializeComponent()
		{
			this._headerPanel = new System.Windows.Forms.Panel();
			this._headerLabel = new System.Windows.Forms.Label();
			this._buttonPrevious = new DevExpress.XtraEditors.SimpleButton();
			this._buttonNext = new DevExpress.XtraEditors.SimpleButton();
			this._buttonFinish = new DevExpress.XtraEditors.SimpleButton();
			this._buttonCancel = new DevExpress.XtraEditors.SimpleButton();
			this._headerPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _headerPanel
			// 
			this._headerPanel.BackColor = System.Drawing.Color.White;
			this._headerPanel.Controls.Add(this._headerLabel);
			this._headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this._headerPanel.Location = new System.Drawing.Point(0, 0);
			this._headerPanel.Name = "_headerPanel";
			this._headerPanel.Size = new System.Drawing.Size(634, 109);
			this._headerPanel.TabIndex = 0;
			// 
			// _headerLabel
			// 
			this._headerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._headerLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this._headerLabel.Location = new System.Drawing.Point(12, 12);
			this._headerLabel.Name = "_headerLabel";
			this._headerLabel.Size = new System.Drawing.Size(610, 85);
			this._headerLabel.TabIndex = 0;
			// 
			// _buttonPrevious
			// 
			this._buttonPrevious.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._buttonPrevious.Location = new System.Drawing.Point(304, 420);
			this._buttonPrevious.Name = "_buttonPrevious";
			this._buttonPrevious.Size = new System.Drawing.Size(75, 23);
			this._buttonPrevious.TabIndex = 1;
			this._buttonPrevious.Text = "< Previous";
			this._buttonPrevious.Click += new System.EventHandler(this.OnPreviousClick);
			// 
			// _buttonNext
			// 
			this._buttonNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._buttonNext.Location = new System.Drawing.Point(385, 420);
			this._buttonNext.Name = "_buttonNext";
			this._buttonNext.Size = new System.Drawing.Size(75, 23);
			this._buttonNext.TabIndex = 2;
			this._buttonNext.Text = "Next >";
			this._buttonNext.Click += new System.EventHandler(this.OnNextClick);
			// 
			// _buttonFinish
			// 
			this._buttonFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._buttonFinish.Location = new System.Drawing.Point(466, 420);
			this._buttonFinish.Name = "_buttonFinish";
			this._buttonFinish.Size = new System.Drawing.Size(75, 23);
			this._buttonFinish.TabIndex = 3;
			this._buttonFinish.Text = "Finish";
			this._buttonFinish.Click += new System.EventHandler(this.OnFinishClick);
			// 
			// _buttonCancel
			// 
			this._buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._buttonCancel.Location = new System.Drawing.Point(547, 420);
			this._buttonCancel.Name = "_buttonCancel";
			this._buttonCancel.Size = new System.Drawing.Size(75, 23);
			this._buttonCancel.TabIndex = 4;
			this._buttonCancel.Text = "Cancel";
			this._buttonCancel.Click += new System.EventHandler(this.OnCancelClick);
			// 
			// FormWizardBase
			// 
			this.ClientSize = new System.Drawing.Size(634, 455);
			this.Controls.Add(this._headerPanel);
			this.Controls.Add(this._buttonPrevious);
			this.Controls.Add(this._buttonNext);
			this.Controls.Add(this._buttonFinish);
			this.Controls.Add(this._buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "FormWizardBase";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this._headerPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
