// Stand-in for the DevExpress appearance settings (DevExpress.Utils) that RENVAFEN uses.
using System.Drawing;

namespace DevExpress.Utils
{
	/// <summary>
	/// How a layout group draws its caption: Font is used when Options.UseFont is set.
	/// </summary>
	public class AppearanceObject
	{
		public Font Font { get; set; }

		public AppearanceOptions Options { get; } = new AppearanceOptions();
	}

	public class AppearanceOptions
	{
		public bool UseFont { get; set; }
	}
}
