// Stand-in for the DevExpress editor settings objects (the editors' Properties) that RENVAFEN uses;
// each one sets its editor's System.Windows.Forms properties.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
	public class TextEditProperties
	{
		private readonly TextBox _owner;

		public TextEditProperties(TextBox owner)
		{
			_owner = owner;
		}

		public char PasswordChar
		{
			get { return _owner.PasswordChar; }
			set { _owner.PasswordChar = value; }
		}
	}

	public class SpinEditProperties : TextEditProperties
	{
		public SpinEditProperties(TextBox owner)
			: base(owner)
		{
		}

		public decimal MinValue { get; set; }

		public decimal MaxValue { get; set; }

		public string EditMask { get; set; } = string.Empty;

		/// <summary>
		/// False: the editor takes whole numbers only.
		/// </summary>
		public bool IsFloatValue { get; set; } = true;
	}

	public class ComboBoxProperties
	{
		private readonly ComboBox _owner;

		public ComboBoxProperties(ComboBox owner)
		{
			_owner = owner;
		}

		public ComboBox.ObjectCollection Items => _owner.Items;

		public TextEditStyles TextEditStyle
		{
			get { return _owner.DropDownStyle == ComboBoxStyle.DropDown ? TextEditStyles.Standard : TextEditStyles.DisableTextEditor; }
			set { _owner.DropDownStyle = value == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList; }
		}
	}

	public class LookUpEditProperties
	{
		private readonly ComboBox _owner;

		public LookUpEditProperties(ComboBox owner)
		{
			_owner = owner;
		}

		/// <summary>
		/// A list, table or other bindable source whose rows the editor lists.
		/// </summary>
		public object DataSource
		{
			get { return _owner.DataSource; }
			set { _owner.DataSource = value; }
		}

		/// <summary>
		/// Column captions are not drawn by this drop-down; the setting is kept.
		/// </summary>
		public bool ShowHeader { get; set; } = true;

		/// <summary>
		/// Binds the data source now, also before the editor is placed on a form.
		/// </summary>
		public void ForceInitialize()
		{
			if (_owner.BindingContext == null)
			{
				_owner.BindingContext = new BindingContext();
			}
		}

		/// <summary>
		/// Shows the rows by their first column and takes that column as the value; rows of a plain
		/// value (text, number) show themselves.
		/// </summary>
		public void PopulateColumns()
		{
			if (_owner.DataSource == null)
			{
				return;
			}
			Type itemType = ListBindingHelper.GetListItemType(_owner.DataSource);
			if (itemType == typeof(string) || itemType.IsPrimitive || itemType == typeof(decimal) || itemType == typeof(DateTime))
			{
				return;
			}
			PropertyDescriptorCollection columns = ListBindingHelper.GetListItemProperties(_owner.DataSource);
			if (columns.Count > 0)
			{
				_owner.DisplayMember = columns[0].Name;
				_owner.ValueMember = columns[0].Name;
			}
		}
	}
}
