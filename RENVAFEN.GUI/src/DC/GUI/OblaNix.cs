/*
 * Thin static wrappers over FormMessageBox.ShowMessageBox. Each method fixes the caption and icon
 * for one kind of message. It passes the caller's message, optional exception, buttons and default
 * button straight through, and returns the DialogResult of the button the user chose.
 */
using System;
using System.Windows.Forms;
using RENVAFEN.GUI;

namespace DC.GUI
{
	public static class OblaNix
	{
		public static DialogResult ShowError(string message, Exception ex = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxDefaultButton defButton = MessageBoxDefaultButton.Button1)
		{
			DialogResult result = FormMessageBox.ShowMessageBox("Error", message, MessageBoxIcon.Hand, buttons, defButton, ex);

			return result;
		}

		public static DialogResult ShowWarning(string message, Exception ex = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxDefaultButton defButton = MessageBoxDefaultButton.Button1)
		{
			DialogResult result = FormMessageBox.ShowMessageBox("Warning", message, MessageBoxIcon.Exclamation, buttons, defButton, ex);

			return result;
		}

		public static DialogResult ShowInfo(string message, Exception ex = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxDefaultButton defButton = MessageBoxDefaultButton.Button1)
		{
			DialogResult result = FormMessageBox.ShowMessageBox("Info", message, MessageBoxIcon.Asterisk, buttons, defButton, ex);

			return result;
		}

		/// <summary>
		/// Unlike the other three methods, this one defaults to Yes/No buttons, so callers get
		/// DialogResult.Yes or DialogResult.No unless they pass other buttons.
		/// </summary>
		public static DialogResult ShowQuestion(string message, Exception ex = null, MessageBoxButtons buttons = MessageBoxButtons.YesNo, MessageBoxDefaultButton defButton = MessageBoxDefaultButton.Button1)
		{
			DialogResult result = FormMessageBox.ShowMessageBox("Question", message, MessageBoxIcon.Question, buttons, defButton, ex);

			return result;
		}
	}
}
