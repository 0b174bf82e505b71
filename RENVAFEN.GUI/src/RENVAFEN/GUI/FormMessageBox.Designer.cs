using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using RENVAFEN.GUI.Properties;

namespace RENVAFEN.GUI
{
	public class FormMessageBox : FormBase
	{
		private readonly MessageBoxButtons _buttonsOnForm;

		private readonly int _focusedButton;

		private static bool _detailsHasBeenClickedOnce;

		private readonly string _fileName;

		private IContainer components;

		private PictureBox _icon;

		private SimpleButton _button3;

		private SimpleButton _button2;

		private SimpleButton _button1;

		private SimpleButton _buttonDetails;

		private TextBox _detailsText;

		private TextBox _messageText;

		private SimpleButton _buttonSave;

		private Panel _buttonPanel;

		private Panel panel2;

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		public FormMessageBox()
		{
			InitializeComponent();
		}

		public FormMessageBox(string message, MessageBoxIcon icon, MessageBoxButtons buttons, MessageBoxDefaultButton defButton, Exception ex = null)
			: this()
		{
			string messageType = string.Empty;
			_detailsHasBeenClickedOnce = false;
			switch (icon)
			{
			case MessageBoxIcon.Hand:
				_icon.Image = Resources.msg_error;
				messageType = "Error";
				break;
			case MessageBoxIcon.Question:
				_icon.Image = Resources.msg_question;
				messageType = "Question";
				break;
			case MessageBoxIcon.Asterisk:
				_icon.Image = Resources.msg_information;
				messageType = "Information";
				break;
			case MessageBoxIcon.Exclamation:
				_icon.Image = Resources.msg_warning;
				messageType = "Warning";
				break;
			}
			_fileName = $"{messageType}Message({DateTime.Now.ToString("yyyy-MM-dd#HH.mm.ss")}).txt";
			_buttonsOnForm = buttons;
			string[] buttonNames = Regex.Split(Regex.Replace(buttons.ToString(), "([a-z](?=[A-Z])|[A-Z](?=[A-Z][a-z]))", "$1 "), " ");
			switch (buttonNames.Length)
			{
			case 2:
				_button2.Visible = true;
				_button2.Text = buttonNames[0];
				break;
			case 3:
				_button1.Visible = true;
				_button1.Text = buttonNames[0];
				_button2.Visible = true;
				_button2.Text = buttonNames[1];
				break;
			}
			_button3.Text = buttonNames[buttonNames.Length - 1];
			switch (defButton)
			{
			case MessageBoxDefaultButton.Button1:
				switch (buttonNames.Length)
				{
				case 1:
					_focusedButton = 3;
					break;
				case 2:
					_focusedButton = 2;
					break;
				case 3:
					_focusedButton = 1;
					break;
				}
				break;
			case MessageBoxDefaultButton.Button2:
				switch (buttonNames.Length)
				{
				case 1:
				case 2:
					_focusedButton = 3;
					break;
				case 3:
					_focusedButton = 2;
					break;
				}
				break;
			default:
				_focusedButton = 3;
				break;
			}
			string messageText = message;
			string detailsText = ((ex != null && !string.IsNullOrEmpty(ex.ToString())) ? ex.ToString() : string.Empty);
			if (ex != null)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append(message);
				if (message != ex.Message)
				{
					stringBuilder.Append("\r\n\r\nDetails: ");
					stringBuilder.Append(ex.Message);
				}
				messageText = stringBuilder.ToString();
			}
			_detailsText.Text = detailsText;
			_messageText.Text = messageText;
			ResizeTextBox(_messageText);
			if (detailsText.Length > 0)
			{
				_buttonDetails.Visible = true;
				_buttonSave.Visible = true;
			}
		}

		public void ResizeTextBox(TextBox textBox)
		{
			int detailsTop = _detailsText.Location.Y;
			string[] messageLines = Regex.Split(_messageText.Text, Environment.NewLine);
			int longestMessageLine = 0;
			for (int i = 0; i < messageLines.Length; i++)
			{
				longestMessageLine = ((messageLines[i].Length > messageLines[longestMessageLine].Length) ? i : longestMessageLine);
			}
			string[] detailsLines = Regex.Split(_detailsText.Text, Environment.NewLine);
			int longestDetailsLine = 0;
			for (int j = 0; j < detailsLines.Length; j++)
			{
				longestDetailsLine = ((detailsLines[j].Length > detailsLines[longestDetailsLine].Length) ? j : longestDetailsLine);
			}
			Graphics graphics = Graphics.FromImage(new Bitmap(1, 1));
			int messageWidth = (int)graphics.MeasureString(messageLines[longestMessageLine], _messageText.Font).Width;
			int detailsWidth = (int)graphics.MeasureString(detailsLines[longestDetailsLine], _messageText.Font).Width;
			int width = ((messageWidth > detailsWidth) ? messageWidth : detailsWidth);
			width += 80;
			if (width > _messageText.MaximumSize.Width)
			{
				base.Width = _messageText.MaximumSize.Width;
			}
			else if (width < _messageText.MinimumSize.Width)
			{
				base.Width = _messageText.MinimumSize.Width;
			}
			else
			{
				base.Width = width;
			}
			int lineCount = Type.GetType("Mono.Runtime") == null ? SendMessage(textBox.Handle, 186, IntPtr.Zero, IntPtr.Zero).ToInt32() : textBox.GetLineFromCharIndex(textBox.TextLength) + 1;
			_messageText.Height = lineCount * _messageText.Font.Height;
			int heightDelta = _messageText.Height - _messageText.MinimumSize.Height;
			base.Height += heightDelta;
			_detailsText.Location = new Point(_detailsText.Location.X, detailsTop + heightDelta);
		}

		public static DialogResult ShowMessageBox(string caption, string message, MessageBoxIcon icon, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, Exception ex)
		{
			FormMessageBox formMessageBox = new FormMessageBox(message, icon, buttons, defaultButton, ex);
			formMessageBox.Text = caption;
			using (FormMessageBox formMessageBox2 = formMessageBox)
			{
				Screen screen = Screen.FromPoint(Cursor.Position);
				formMessageBox2.Location = new Point(screen.Bounds.X + screen.WorkingArea.Width / 2 - formMessageBox2.Width / 2, screen.WorkingArea.Height / 2 - formMessageBox2.Height / 2);
				formMessageBox2.StartPosition = FormStartPosition.Manual;
				return formMessageBox2.ShowDialog();
			}
		}

		private void _button1_Click(object sender, EventArgs e)
		{
			switch (_buttonsOnForm)
			{
			case MessageBoxButtons.AbortRetryIgnore:
				base.DialogResult = DialogResult.Abort;
				break;
			case MessageBoxButtons.YesNoCancel:
				base.DialogResult = DialogResult.Yes;
				break;
			}
		}

		private void _button2_Click(object sender, EventArgs e)
		{
			switch (_buttonsOnForm)
			{
			case MessageBoxButtons.AbortRetryIgnore:
				base.DialogResult = DialogResult.Retry;
				break;
			case MessageBoxButtons.RetryCancel:
				base.DialogResult = DialogResult.Retry;
				break;
			case MessageBoxButtons.OKCancel:
				base.DialogResult = DialogResult.OK;
				break;
			case MessageBoxButtons.YesNo:
				base.DialogResult = DialogResult.Yes;
				break;
			case MessageBoxButtons.YesNoCancel:
				base.DialogResult = DialogResult.No;
				break;
			}
		}

		private void _button3_Click(object sender, EventArgs e)
		{
			switch (_buttonsOnForm)
			{
			case MessageBoxButtons.AbortRetryIgnore:
				base.DialogResult = DialogResult.Ignore;
				break;
			case MessageBoxButtons.RetryCancel:
				base.DialogResult = DialogResult.Cancel;
				break;
			case MessageBoxButtons.OK:
				base.DialogResult = DialogResult.OK;
				break;
			case MessageBoxButtons.OKCancel:
				base.DialogResult = DialogResult.Cancel;
				break;
			case MessageBoxButtons.YesNo:
				base.DialogResult = DialogResult.No;
				break;
			case MessageBoxButtons.YesNoCancel:
				base.DialogResult = DialogResult.Cancel;
				break;
			}
		}

		private void _buttonDetails_Click(object sender, EventArgs e)
		{
			string arrow = null;
			int y = _detailsText.Location.Y;
			if (_detailsHasBeenClickedOnce)
			{
				base.Size = new Size(base.Width, _buttonPanel.Size.Height + panel2.Size.Height + _detailsText.MinimumSize.Height);
				_detailsText.Visible = false;
				_detailsHasBeenClickedOnce = false;
				arrow = Convert.ToChar(187).ToString();
			}
			else
			{
				base.Size = new Size(base.Width, base.Height + 270);
				_detailsText.Visible = true;
				_detailsText.Height = 270;
				_detailsText.Width = base.Size.Width - 12;
				_detailsText.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
				_detailsHasBeenClickedOnce = true;
				arrow = Convert.ToChar(171).ToString();
			}
			_detailsText.Location = new Point(_detailsText.Location.X, y);
			_buttonDetails.Text = "Details  " + arrow;
		}

		private void FormMessageBox_Shown(object sender, EventArgs e)
		{
			Control ctl = _buttonPanel.Controls[$"_button{_focusedButton}"];
			ctl.Focus();
		}

		private void _buttonSave_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog saveFileDialog = new SaveFileDialog())
			{
				saveFileDialog.Filter = "Text files|*.txt|All files|*.*";
				saveFileDialog.RestoreDirectory = true;
				saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				saveFileDialog.FileName = _fileName ?? "Message.txt";
				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					Stream stream = saveFileDialog.OpenFile();
					StreamWriter streamWriter = new StreamWriter(stream);
					streamWriter.Write(_messageText.Text);
					streamWriter.Write(_detailsText.Text);
					streamWriter.Flush();
					stream.Close();
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._button3 = new DevExpress.XtraEditors.SimpleButton();
			this._button2 = new DevExpress.XtraEditors.SimpleButton();
			this._button1 = new DevExpress.XtraEditors.SimpleButton();
			this._buttonDetails = new DevExpress.XtraEditors.SimpleButton();
			this._icon = new System.Windows.Forms.PictureBox();
			this._detailsText = new System.Windows.Forms.TextBox();
			this._messageText = new System.Windows.Forms.TextBox();
			this._buttonSave = new DevExpress.XtraEditors.SimpleButton();
			this._buttonPanel = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this._icon)).BeginInit();
			this._buttonPanel.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// _button3
			// 
			this._button3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._button3.Location = new System.Drawing.Point(597, 15);
			this._button3.Name = "_button3";
			this._button3.Size = new System.Drawing.Size(75, 23);
			this._button3.TabIndex = 2;
			this._button3.Text = "Button3";
			this._button3.Click += new System.EventHandler(this._button3_Click);
			// 
			// _button2
			// 
			this._button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._button2.Location = new System.Drawing.Point(517, 15);
			this._button2.Name = "_button2";
			this._button2.Size = new System.Drawing.Size(75, 23);
			this._button2.TabIndex = 2;
			this._button2.Text = "Button2";
			this._button2.Visible = false;
			this._button2.Click += new System.EventHandler(this._button2_Click);
			// 
			// _button1
			// 
			this._button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._button1.Location = new System.Drawing.Point(437, 15);
			this._button1.Name = "_button1";
			this._button1.Size = new System.Drawing.Size(75, 23);
			this._button1.TabIndex = 2;
			this._button1.Text = "Button1";
			this._button1.Visible = false;
			this._button1.Click += new System.EventHandler(this._button1_Click);
			// 
			// _buttonDetails
			// 
			this._buttonDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._buttonDetails.Location = new System.Drawing.Point(11, 15);
			this._buttonDetails.Name = "_buttonDetails";
			this._buttonDetails.Size = new System.Drawing.Size(75, 23);
			this._buttonDetails.TabIndex = 2;
			this._buttonDetails.Text = "Details  »";
			this._buttonDetails.Visible = false;
			this._buttonDetails.Click += new System.EventHandler(this._buttonDetails_Click);
			// 
			// _icon
			// 
			this._icon.Image = global::RENVAFEN.GUI.Properties.Resources.msg_question;
			this._icon.Location = new System.Drawing.Point(11, 3);
			this._icon.Name = "_icon";
			this._icon.Size = new System.Drawing.Size(50, 50);
			this._icon.TabIndex = 0;
			this._icon.TabStop = false;
			// 
			// _detailsText
			// 
			this._detailsText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._detailsText.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(237)))), ((int)(((byte)(237)))));
			this._detailsText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._detailsText.Location = new System.Drawing.Point(0, 100);
			this._detailsText.MaximumSize = new System.Drawing.Size(725, 0);
			this._detailsText.MinimumSize = new System.Drawing.Size(260, 0);
			this._detailsText.Multiline = true;
			this._detailsText.Name = "_detailsText";
			this._detailsText.ReadOnly = true;
			this._detailsText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this._detailsText.Size = new System.Drawing.Size(690, 28);
			this._detailsText.TabIndex = 3;
			this._detailsText.Visible = false;
			// 
			// _messageText
			// 
			this._messageText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._messageText.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(237)))), ((int)(((byte)(237)))));
			this._messageText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this._messageText.CausesValidation = false;
			this._messageText.Location = new System.Drawing.Point(70, 17);
			this._messageText.MaximumSize = new System.Drawing.Size(650, 0);
			this._messageText.MinimumSize = new System.Drawing.Size(260, 80);
			this._messageText.Multiline = true;
			this._messageText.Name = "_messageText";
			this._messageText.ReadOnly = true;
			this._messageText.Size = new System.Drawing.Size(602, 80);
			this._messageText.TabIndex = 4;
			this._messageText.TabStop = false;
			// 
			// _buttonSave
			// 
			this._buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._buttonSave.Location = new System.Drawing.Point(92, 15);
			this._buttonSave.Name = "_buttonSave";
			this._buttonSave.Size = new System.Drawing.Size(75, 23);
			this._buttonSave.TabIndex = 2;
			this._buttonSave.Text = "Save";
			this._buttonSave.Visible = false;
			this._buttonSave.Click += new System.EventHandler(this._buttonSave_Click);
			// 
			// _buttonPanel
			// 
			this._buttonPanel.Controls.Add(this._buttonSave);
			this._buttonPanel.Controls.Add(this._button3);
			this._buttonPanel.Controls.Add(this._button2);
			this._buttonPanel.Controls.Add(this._buttonDetails);
			this._buttonPanel.Controls.Add(this._button1);
			this._buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._buttonPanel.Location = new System.Drawing.Point(0, 124);
			this._buttonPanel.MaximumSize = new System.Drawing.Size(0, 45);
			this._buttonPanel.MinimumSize = new System.Drawing.Size(0, 45);
			this._buttonPanel.Name = "_buttonPanel";
			this._buttonPanel.Size = new System.Drawing.Size(682, 45);
			this._buttonPanel.TabIndex = 5;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this._messageText);
			this.panel2.Controls.Add(this._icon);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(682, 100);
			this.panel2.TabIndex = 6;
			// 
			// FormMessageBox
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(682, 169);
			this.ControlBox = false;
			this.Controls.Add(this._detailsText);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this._buttonPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(0, 177);
			this.Name = "FormMessageBox";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "FormMessage";
			this.TopMost = true;
			this.Shown += new System.EventHandler(this.FormMessageBox_Shown);
			((System.ComponentModel.ISupportInitialize)(this._icon)).EndInit();
			this._buttonPanel.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
