using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DC.GUI;
using RENVAFEN.GUI;
using Xunit;

namespace RENVAFEN.Tests.GUI
{
	/// <summary>
	/// Shows the message boxes on an X display (xvfb-run) and works them as a user would.
	/// </summary>
	public class MessageBoxTests
	{
		[Fact]
		public void ShowErrorShowsTheExceptionAndSavesTheDetails()
		{
			string folder = Path.Combine(Path.GetTempPath(), "renvafen-gui-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Exception error = new InvalidOperationException("Table GL missing");
			string text = null, fileName = null;
			string[] buttons = null;
			DialogResult result = RunOnUiThread(() =>
			{
				When(form => form is FormMessageBox, box =>
				{
					text = Find<TextBox>(box, "_messageText").Text;
					buttons = Find<Panel>(box, "_buttonPanel").Controls.Cast<Control>().Where(c => c.Visible).OrderBy(c => c.Left).Select(c => c.Text).ToArray();
					// Mono's save dialog: a combo box holding the proposed file name, and a Save button.
					When(form => form.Controls.OfType<ComboBox>().Any(c => c.Text.StartsWith("ErrorMessage(")), dialog =>
					{
						ComboBox name = dialog.Controls.OfType<ComboBox>().First(c => c.Text.StartsWith("ErrorMessage("));
						fileName = name.Text;
						name.Text = Path.Combine(folder, fileName);
						dialog.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
					});
					Find<Button>(box, "_buttonSave").PerformClick();
					Find<Button>(box, "_button3").PerformClick();
				});
				return OblaNix.ShowError("Could not read the ledger.", error);
			});
			Assert.Equal(DialogResult.OK, result);
			Assert.Equal("Could not read the ledger.\r\n\r\nDetails: Table GL missing", text);
			Assert.Equal(new[] { "Details  »", "Save", "OK" }, buttons);
			Assert.Matches(@"^ErrorMessage\(\d{4}-\d\d-\d\d#\d\d\.\d\d\.\d\d\)\.txt$", fileName);
			Assert.Equal(text + error, File.ReadAllText(Path.Combine(folder, fileName)));
			Directory.Delete(folder, true);
		}

		[Fact]
		public void ShowQuestionAnswersWithThePressedButton()
		{
			DialogResult result = RunOnUiThread(() =>
			{
				When(form => form is FormMessageBox, box => Find<Panel>(box, "_buttonPanel").Controls.OfType<Button>().Single(b => b.Visible && b.Text == "Yes").PerformClick());
				return OblaNix.ShowQuestion("Overwrite the file?");
			});
			Assert.Equal(DialogResult.Yes, result);
		}

		[Fact]
		public void LongMessageGrowsTheBox()
		{
			int height = 0, minimum = 0;
			RunOnUiThread(() =>
			{
				When(form => form is FormMessageBox, box =>
				{
					TextBox message = Find<TextBox>(box, "_messageText");
					height = message.Height;
					minimum = message.MinimumSize.Height;
					Find<Button>(box, "_button3").PerformClick();
				});
				return OblaNix.ShowInfo(string.Join("\r\n", Enumerable.Range(1, 12).Select(i => "Line " + i)));
			});
			Assert.True(height > minimum, $"message height {height}, minimum {minimum}");
		}

		private static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true).Single();
		}

		/// <summary>
		/// Once a visible form matches, runs act on it from that form's message loop.
		/// </summary>
		private static void When(Func<Form, bool> match, Action<Form> act)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (sender, e) =>
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
				if (form != null)
				{
					timer.Stop();
					timer.Dispose();
					form.BeginInvoke(act, form);
				}
			};
			timer.Start();
		}

		private static T RunOnUiThread<T>(Func<T> show)
		{
			T result = default(T);
			Exception failure = null;
			Thread thread = new Thread(() =>
			{
				try
				{
					result = show();
				}
				catch (Exception ex)
				{
					failure = ex;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the dialog was not closed in time");
			if (failure != null)
			{
				throw new Exception("UI thread failed", failure);
			}
			return result;
		}
	}
}
