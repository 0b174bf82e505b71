using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace RENVAFEN.GUI.Properties
{
	/// <summary>
	/// The images and icon of the message box and the forms, read from Resources.resx.
	/// </summary>
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("RENVAFEN.GUI.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		internal static Icon IconError => (Icon)ResourceManager.GetObject("IconError", resourceCulture);

		internal static Bitmap msg_error => (Bitmap)ResourceManager.GetObject("msg_error", resourceCulture);

		internal static Bitmap msg_information => (Bitmap)ResourceManager.GetObject("msg_information", resourceCulture);

		internal static Bitmap msg_question => (Bitmap)ResourceManager.GetObject("msg_question", resourceCulture);

		internal static Bitmap msg_warning => (Bitmap)ResourceManager.GetObject("msg_warning", resourceCulture);
	}
}
