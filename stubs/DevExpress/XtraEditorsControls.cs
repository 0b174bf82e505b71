// Stand-in for the DevExpress editor helper types (namespace DevExpress.XtraEditors.Controls) that
// RENVAFEN uses.
using System;

namespace DevExpress.XtraEditors.Controls
{
	public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

	/// <summary>
	/// Raised by ButtonEdit when its button is clicked.
	/// </summary>
	public class ButtonPressedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Whether the text part of a drop-down editor can be typed in.
	/// </summary>
	public enum TextEditStyles
	{
		Standard,
		DisableTextEditor
	}
}
