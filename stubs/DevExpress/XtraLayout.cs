// Stand-in for the DevExpress layout control (DevExpress.XtraLayout and DevExpress.XtraLayout.Utils)
// that RENVAFEN uses: a LayoutControl that stacks the controls of its Root group one under the
// other, each with its caption to the left, in a frame titled with the group's Text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraLayout
{
	public class LayoutControl : ScrollableControl, ISupportInitialize
	{
		private const int Gap = 4;

		private LayoutControlGroup _root;

		private int _initCount;

		public LayoutControl()
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			AutoScroll = true;
		}

		public bool AllowCustomizationMenu { get; set; } = true;

		public LayoutControlGroup Root
		{
			get { return _root; }
			set
			{
				_root?.SetOwner(null);
				_root = value;
				_root?.SetOwner(this);
				ItemsChanged();
			}
		}

		public void BeginInit()
		{
			_initCount++;
		}

		public void EndInit()
		{
			if (_initCount > 0 && --_initCount == 0)
			{
				ItemsChanged();
			}
		}

		/// <summary>
		/// Puts the controls and captions of every item into this control, takes out those no longer
		/// in the layout, and lays them out again.
		/// </summary>
		internal void ItemsChanged()
		{
			if (_initCount > 0)
			{
				return;
			}
			List<Control> wanted = new List<Control>();
			if (_root != null)
			{
				CollectControls(_root, wanted);
			}
			List<Control> present = new List<Control>();
			foreach (Control control in Controls)
			{
				present.Add(control);
			}
			foreach (Control control in present)
			{
				if (!wanted.Contains(control))
				{
					Controls.Remove(control);
				}
			}
			foreach (Control control in wanted)
			{
				if (!Controls.Contains(control))
				{
					Controls.Add(control);
				}
			}
			PerformLayout();
			Invalidate();
		}

		private static void CollectControls(LayoutGroup group, List<Control> controls)
		{
			foreach (BaseLayoutItem item in group.Items)
			{
				LayoutControlItem controlItem = item as LayoutControlItem;
				if (controlItem != null && controlItem.Control != null)
				{
					controls.Add(controlItem.Caption);
					controls.Add(controlItem.Control);
				}
				LayoutGroup subGroup = item as LayoutGroup;
				if (subGroup != null)
				{
					CollectControls(subGroup, controls);
				}
			}
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			if (_root == null || _initCount > 0)
			{
				return;
			}
			// When the items do not fit, a vertical scroll bar takes room from their width.
			Point origin = AutoScrollPosition;
			int height = ArrangeGroup(_root, new Rectangle(origin.X, origin.Y, Width - 1, 0));
			if (height >= Height)
			{
				height = ArrangeGroup(_root, new Rectangle(origin.X, origin.Y, Width - SystemInformation.VerticalScrollBarWidth - 1, 0));
			}
			AutoScrollMinSize = new Size(0, height + 1);
			Invalidate();
		}

		/// <summary>
		/// Places the group's items in bounds (its height is ignored) and gives the height used.
		/// </summary>
		private int ArrangeGroup(LayoutGroup group, Rectangle bounds)
		{
			XtraLayout.Utils.Padding padding = group.Padding;
			int captionHeight = CaptionFont(group).Height + Gap;
			int left = bounds.Left + 1 + padding.Left;
			int width = bounds.Width - 2 - padding.Left - padding.Right;
			int y = bounds.Top + captionHeight + padding.Top;
			int labelWidth = 0;
			foreach (BaseLayoutItem item in group.Items)
			{
				LayoutControlItem controlItem = item as LayoutControlItem;
				if (controlItem != null && controlItem.Control != null && !string.IsNullOrEmpty(controlItem.Text) && controlItem.Visibility != XtraLayout.Utils.LayoutVisibility.Never)
				{
					labelWidth = Math.Max(labelWidth, TextRenderer.MeasureText(controlItem.Text, Font).Width);
				}
			}
			foreach (BaseLayoutItem item in group.Items)
			{
				LayoutControlItem controlItem = item as LayoutControlItem;
				if (controlItem != null && controlItem.Control != null && controlItem.Visibility == XtraLayout.Utils.LayoutVisibility.Never)
				{
					controlItem.Control.Visible = false;
					controlItem.Caption.Visible = false;
				}
				else if (controlItem != null && controlItem.Control != null)
				{
					Control control = controlItem.Control;
					int controlLeft = left + (labelWidth > 0 ? labelWidth + Gap : 0);
					control.SetBounds(controlLeft, y, Math.Max(20, left + width - controlLeft), control.Height);
					controlItem.Caption.SetBounds(left, y + Math.Max(0, (control.Height - Font.Height) / 2), labelWidth, Font.Height + 2);
					y += control.Height + Gap;
				}
				LayoutGroup subGroup = item as LayoutGroup;
				if (subGroup != null)
				{
					y += ArrangeGroup(subGroup, new Rectangle(left, y, width, 0)) + Gap;
				}
			}
			int height = y - bounds.Top + padding.Bottom;
			group.Bounds = new Rectangle(bounds.Left, bounds.Top, bounds.Width, height);
			return height;
		}

		private Font CaptionFont(LayoutGroup group)
		{
			LayoutControlGroup controlGroup = group as LayoutControlGroup;
			if (controlGroup != null && controlGroup.AppearanceGroup.Options.UseFont && controlGroup.AppearanceGroup.Font != null)
			{
				return controlGroup.AppearanceGroup.Font;
			}
			return Font;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_root != null)
			{
				PaintGroup(e.Graphics, _root);
			}
		}

		private void PaintGroup(Graphics graphics, LayoutGroup group)
		{
			Rectangle bounds = group.Bounds;
			Font font = CaptionFont(group);
			ControlPaint.DrawBorder(graphics, bounds, SystemColors.ControlDark, ButtonBorderStyle.Solid);
			TextRenderer.DrawText(graphics, group.Text, font, new Point(bounds.Left + 4, bounds.Top + Gap / 2), ForeColor);
			foreach (BaseLayoutItem item in group.Items)
			{
				LayoutGroup subGroup = item as LayoutGroup;
				if (subGroup != null)
				{
					PaintGroup(graphics, subGroup);
				}
			}
		}
	}

	/// <summary>
	/// An entry of a layout group: a control with its caption, or a group.
	/// </summary>
	public abstract class BaseLayoutItem
	{
		private string _text = string.Empty;

		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// The caption.
		/// </summary>
		public string Text
		{
			get { return _text; }
			set
			{
				_text = value ?? string.Empty;
				OnTextChanged();
			}
		}

		public object Tag { get; set; }

		/// <summary>
		/// The group this item is in.
		/// </summary>
		public LayoutGroup Parent { get; internal set; }

		internal virtual LayoutControl Owner => Parent?.Owner;

		internal virtual void OnTextChanged()
		{
			Owner?.Invalidate();
		}
	}

	/// <summary>
	/// A control placed in a layout, with its caption shown to the left of it.
	/// </summary>
	public class LayoutControlItem : BaseLayoutItem
	{
		private Control _control;

		public LayoutControlItem()
		{
			Caption = new Label { AutoSize = false, TextAlign = ContentAlignment.MiddleLeft };
		}

		internal Label Caption { get; }

		/// <summary>
		/// Never hides the control and its caption and leaves no room for them.
		/// </summary>
		public XtraLayout.Utils.LayoutVisibility Visibility
		{
			get { return _visibility; }
			set
			{
				_visibility = value;
				Owner?.PerformLayout();
			}
		}

		private XtraLayout.Utils.LayoutVisibility _visibility;

		public Control Control
		{
			get { return _control; }
			set
			{
				_control = value;
				Owner?.ItemsChanged();
			}
		}

		internal override void OnTextChanged()
		{
			Caption.Text = Text;
			Owner?.PerformLayout();
		}
	}

	public class LayoutGroup : BaseLayoutItem
	{
		public LayoutGroup()
		{
			Items = new LayoutGroupItemCollection(this);
		}

		public LayoutGroupItemCollection Items { get; }

		public XtraLayout.Utils.Padding Padding { get; set; }

		internal Rectangle Bounds { get; set; }

		/// <summary>
		/// Adds the control with its caption at the end of the group.
		/// </summary>
		public LayoutControlItem AddItem(string text, Control control)
		{
			LayoutControlItem item = new LayoutControlItem { Text = text, Control = control };
			Items.Add(item);
			return item;
		}
	}

	/// <summary>
	/// A group with a styled caption: the root of a LayoutControl, or a group inside another.
	/// </summary>
	public class LayoutControlGroup : LayoutGroup, ISupportInitialize
	{
		private LayoutControl _owner;

		public AppearanceObject AppearanceGroup { get; } = new AppearanceObject();

		public string CustomizationFormText { get; set; } = string.Empty;

		/// <summary>
		/// A root group fills its LayoutControl; the values are kept.
		/// </summary>
		public Point Location { get; set; }

		public Size Size { get; set; }

		internal override LayoutControl Owner => _owner ?? base.Owner;

		internal void SetOwner(LayoutControl owner)
		{
			_owner = owner;
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
			Owner?.ItemsChanged();
		}
	}

	public class LayoutGroupItemCollection : Collection<BaseLayoutItem>
	{
		private readonly LayoutGroup _group;

		internal LayoutGroupItemCollection(LayoutGroup group)
		{
			_group = group;
		}

		protected override void InsertItem(int index, BaseLayoutItem item)
		{
			base.InsertItem(index, item);
			item.Parent = _group;
			Changed();
		}

		protected override void SetItem(int index, BaseLayoutItem item)
		{
			this[index].Parent = null;
			base.SetItem(index, item);
			item.Parent = _group;
			Changed();
		}

		protected override void RemoveItem(int index)
		{
			this[index].Parent = null;
			base.RemoveItem(index);
			Changed();
		}

		protected override void ClearItems()
		{
			foreach (BaseLayoutItem item in this)
			{
				item.Parent = null;
			}
			base.ClearItems();
			Changed();
		}

		private void Changed()
		{
			_group.Owner?.ItemsChanged();
		}
	}
}

namespace DevExpress.XtraLayout.Utils
{
	public enum LayoutVisibility
	{
		Always,
		Never
	}

	/// <summary>
	/// Space kept free inside a layout group's frame.
	/// </summary>
	public struct Padding
	{
		public Padding(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Left { get; set; }

		public int Top { get; set; }

		public int Right { get; set; }

		public int Bottom { get; set; }
	}
}
