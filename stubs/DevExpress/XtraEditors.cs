// Stand-in for the DevExpress XtraEditors controls (namespace DevExpress.XtraEditors) that RENVAFEN
// uses. Each editor is a System.Windows.Forms control carrying only the members RENVAFEN calls.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	/// <summary>
	/// The form all RENVAFEN windows derive from; a plain Form.
	/// </summary>
	public class XtraForm : Form
	{
	}

	public class SimpleButton : Button
	{
	}

	/// <summary>
	/// One-line text editor. EditValueChanged fires on every change of the text, so once per keystroke.
	/// </summary>
	public class TextEdit : TextBox
	{
		public TextEdit()
		{
			Properties = new TextEditProperties(this);
		}

		public TextEditProperties Properties { get; }

		public event EventHandler EditValueChanged;

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			OnEditValueChanged(e);
		}

		protected virtual void OnEditValueChanged(EventArgs e)
		{
			EditValueChanged?.Invoke(this, e);
		}
	}

	/// <summary>
	/// Number editor. Value is the number as typed, also when it lies outside MinValue..MaxValue: the
	/// caller checks the limits and writes a corrected value back.
	/// </summary>
	public class SpinEdit : TextEdit
	{
		public SpinEdit()
		{
			Properties = new SpinEditProperties(this);
			TextAlign = HorizontalAlignment.Right;
			Text = "0";
		}

		public new SpinEditProperties Properties { get; }

		public decimal Value
		{
			get
			{
				decimal value;
				return decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value) ? value : 0m;
			}
			set
			{
				Text = (Properties.IsFloatValue ? value : decimal.Truncate(value)).ToString(CultureInfo.CurrentCulture);
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// Whole numbers take digits and a minus sign only.
			if (!Properties.IsFloatValue && !char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '-')
			{
				e.Handled = true;
			}
			base.OnKeyPress(e);
		}
	}

	public class CheckEdit : CheckBox
	{
	}

	/// <summary>
	/// Drop-down list; with TextEditStyles.DisableTextEditor only the listed items can be chosen.
	/// </summary>
	public class ComboBoxEdit : ComboBox
	{
		public ComboBoxEdit()
		{
			Properties = new ComboBoxProperties(this);
		}

		public ComboBoxProperties Properties { get; }
	}

	/// <summary>
	/// Date editor on a text box. An empty box holds DateTime.MinValue; any date can be held, also
	/// before 1753. Setting DateTime raises EditValueChanged at once; typed text raises it only when
	/// it is accepted, on Enter or on leaving the field, not on every keystroke. Typed text that is
	/// not empty and not a date puts back the last accepted date and raises nothing.
	/// </summary>
	public class DateEdit : TextEdit
	{
		private string _acceptedText = string.Empty;

		public DateTime DateTime
		{
			get
			{
				DateTime value;
				return System.DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value) ? value : System.DateTime.MinValue;
			}
			set
			{
				_acceptedText = value == System.DateTime.MinValue ? string.Empty : value.ToString("d", CultureInfo.CurrentCulture);
				Text = _acceptedText;
			}
		}

		protected override void OnEditValueChanged(EventArgs e)
		{
			if (Text == _acceptedText)
			{
				base.OnEditValueChanged(e);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				AcceptText();
			}
			base.OnKeyDown(e);
		}

		protected override void OnLeave(EventArgs e)
		{
			AcceptText();
			base.OnLeave(e);
		}

		private void AcceptText()
		{
			DateTime value;
			if (Text.Length > 0 && !System.DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value))
			{
				// While _acceptedText is null the text differs from it, so putting it back raises nothing.
				string accepted = _acceptedText;
				_acceptedText = null;
				Text = accepted;
				_acceptedText = accepted;
			}
			else if (Text != _acceptedText)
			{
				_acceptedText = Text;
				base.OnEditValueChanged(EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Text editor with a button at its right end: clicking the button raises ButtonClick.
	/// </summary>
	public class ButtonEdit : TextEdit
	{
		private readonly Button _button;

		public ButtonEdit()
		{
			_button = new Button { Text = "...", TabStop = false, Cursor = Cursors.Default };
			_button.Click += (sender, e) => ButtonClick?.Invoke(this, new ButtonPressedEventArgs());
			Controls.Add(_button);
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			_button.SetBounds(ClientSize.Width - 22, 0, 22, ClientSize.Height);
		}

		public event ButtonPressedEventHandler ButtonClick;
	}

	/// <summary>
	/// Editable drop-down that lists the rows of Properties.DataSource, showing their first column.
	/// </summary>
	public class LookUpEdit : ComboBox
	{
		public LookUpEdit()
		{
			Properties = new LookUpEditProperties(this);
		}

		public LookUpEditProperties Properties { get; }

		/// <summary>
		/// The chosen row's value (its first column once the columns are populated), or null when
		/// nothing is chosen. Setting null clears the choice and the text.
		/// </summary>
		public object EditValue
		{
			get
			{
				if (SelectedIndex < 0)
				{
					return null;
				}
				return string.IsNullOrEmpty(ValueMember) ? SelectedItem : SelectedValue;
			}
			set
			{
				if (value == null)
				{
					// A bound list takes the first -1 back to its current row; the second one holds.
					SelectedIndex = -1;
					SelectedIndex = -1;
					Text = string.Empty;
				}
				else if (string.IsNullOrEmpty(ValueMember))
				{
					SelectedItem = value;
				}
				else
				{
					SelectedValue = value;
				}
			}
		}
	}
}
