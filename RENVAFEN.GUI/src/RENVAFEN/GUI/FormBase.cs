/*
 * Base XtraForm for the application's screens. A static constructor sets a shared icon and the
 * DevExpress "Black" skin once per process. Initialize hooks KeyDown on every nested control so
 * that F1 key combinations reach OnControlKeyDown, which sends Ctrl+F1 and plain F1 to ShowHelp
 * and Alt+F1 to ShowFormName. ShowHelp picks a .chm file and topic from the form's Name, and from
 * its Tag for some forms. Dispose unhooks the same handlers recursively, and derived forms
 * override the virtual hooks that here just return true or an empty string.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DC.GUI;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;
using RENVAFEN.GUI.Properties;

namespace RENVAFEN.GUI
{
	public class FormBase : XtraForm
	{
		static readonly Icon _appIcon;

		static readonly DefaultLookAndFeel _lookAndFeel;

		protected static readonly DialogResult[] _okButton = new DialogResult[1] { DialogResult.OK };

		protected static readonly DialogResult[] _yesNoButton = new DialogResult[2]
		{
			DialogResult.Yes,
			DialogResult.No
		};

		static FormBase()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FormWizardBase));
			_appIcon = Resources.IconError;
			_lookAndFeel = new DefaultLookAndFeel();
			_lookAndFeel.LookAndFeel.SkinName = "Black";
		}

		public virtual string GetScreenInfo()
		{
			return string.Empty;
		}

		public virtual bool Initialize()
		{
			InstallKeyHandler();
			return true;
		}

		public void InstallKeyHandler()
		{
			foreach (Control control in Controls)
			{
				InstallKeyHandler(control);
			}
		}

		public void InstallKeyHandler(Control control)
		{
			// Recursion gives the handler to every control at any depth; calling this twice on the
			// same control subscribes it twice, so the handler would then run twice per key press.
			control.KeyDown += OnControlKeyDown;
			foreach (Control control2 in control.Controls)
			{
				InstallKeyHandler(control2);
			}
		}

		public virtual void OnControlKeyDown(object sender, KeyEventArgs eventArgs)
		{
			// Each branch sets Handled and the later branches test it, so Ctrl+F1 or Alt+F1 never
			// also falls through to the plain F1 branch below.
			if (eventArgs.Control && eventArgs.KeyCode == Keys.F1 && !eventArgs.Handled)
			{
				eventArgs.Handled = true;
				ShowHelp("location");
			}
			if (eventArgs.Alt && eventArgs.KeyCode == Keys.F1 && !eventArgs.Handled)
			{
				eventArgs.Handled = true;
				ShowFormName();
			}
			if (eventArgs.KeyCode == Keys.F1 && !eventArgs.Handled)
			{
				eventArgs.Handled = true;
				ShowHelp("help");
			}
		}

		public virtual bool RefreshParameters()
		{
			return true;
		}

		public void RemoveKeyHandler()
		{
			foreach (Control control in Controls)
			{
				RemoveKeyHandler(control);
			}
		}

		public void RemoveKeyHandler(Control control)
		{
			control.KeyDown -= OnControlKeyDown;
			foreach (Control control2 in control.Controls)
			{
				RemoveKeyHandler(control2);
			}
		}

		public void ShowFormName()
		{
			DC.GUI.OblaNix.ShowInfo("form: " + Name + GetScreenInfo());
		}

		public void ShowHelp(string helpType)
		{
			string helpFile = string.Empty;
			string topicId = string.Empty;
			switch (Name.ToLowerInvariant())
			{
			case "formdatasource":
				helpFile = "Datacollector.chm";
				topicId = "Connectoren";
				break;
			case "formentity":
			case "formdatasourceparameters":
			{
				// Tag must hold at least two ';'-separated parts, otherwise indexing parts[1]
				// throws. For example, "Sales Order;lines" gives Sales_Order.chm with topic
				// Sales_Order_lines, while a second part of "company" gives the
				// Sales_Order_Administraties topic.
				string[] parts = Tag.ToString().Split(';');
				if (parts[1].ToString() != "company")
				{
					helpFile = StripIllegalChars(parts[0]) + ".chm";
					topicId = StripIllegalChars(parts[0] + "_" + parts[1]);
				}
				else
				{
					helpFile = StripIllegalChars(parts[0]) + ".chm";
					topicId = StripIllegalChars(parts[0]) + "_Administraties";
				}
				break;
			}
			case "formdestination":
				helpFile = "Datacollector.chm";
				topicId = "UitvoerGegevens";
				break;
			case "formimport":
				helpFile = "Datacollector.chm";
				topicId = "Uitvoer";
				break;
			default:
				helpFile = "Unknown.chm";
				topicId = "Unknown_999";
				break;
			}
			// Only "help" opens the file; any other value, such as the "location" sent for
			// Ctrl+F1, just reports which file and topic would be used.
			if (helpType == "help")
			{
				string startupPath = Application.StartupPath;
				if (File.Exists(Path.Combine(startupPath, "Help\\" + helpFile)))
				{
					Help.ShowHelp(this, Path.Combine(startupPath, "Help\\" + helpFile), HelpNavigator.Topic, $"ContextHelp/{topicId}.htm");
				}
				else
				{
					DC.GUI.OblaNix.ShowInfo($"Voor dit onderwerp ({Path.Combine(startupPath, "Help\\" + helpFile)}, topic={topicId}) is geen help beschikbaar.");
				}
			}
			else
			{
				DC.GUI.OblaNix.ShowInfo($"Bestand: {helpFile}, \r\nTopicID : {topicId}");
			}
		}

		public string StripIllegalChars(string _string)
		{
			// Spaces become underscores, and path, wildcard and a few other characters are
			// removed. For example, "A/B. c" becomes "A/B._c", then "A/B_c", then "AB_c".
			_string = _string.Replace(" ", "_");
			_string = _string.Replace(".", "");
			_string = _string.Replace("?", "");
			_string = _string.Replace("\\", "");
			_string = _string.Replace("/", "");
			_string = _string.Replace(":", "");
			_string = _string.Replace("*", "");
			_string = _string.Replace("<", "");
			_string = _string.Replace(">", "");
			_string = _string.Replace("|", "");
			_string = _string.Replace("%", "");
			_string = _string.Replace("#", "");
			return _string;
		}

		public virtual bool Translate()
		{
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Unhooks the KeyDown subscriptions that InstallKeyHandler added before base
				// disposal tears the controls down.
				RemoveKeyHandler();
			}
			base.Dispose(disposing);
		}
	}
}
