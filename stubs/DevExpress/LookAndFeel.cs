// Stand-in for the DevExpress skin settings (DevExpress.LookAndFeel) that RENVAFEN uses. The controls
// of this stand-in are not skinned: the skin name is kept and has no effect.
using System.ComponentModel;

namespace DevExpress.LookAndFeel
{
	public class DefaultLookAndFeel : Component
	{
		public LookAndFeelSettings LookAndFeel { get; } = new LookAndFeelSettings();
	}

	public class LookAndFeelSettings
	{
		public string SkinName { get; set; } = string.Empty;
	}
}
