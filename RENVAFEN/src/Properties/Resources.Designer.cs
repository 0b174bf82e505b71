namespace RENVAFEN.Properties
{
  using System.Globalization;
  using System.Resources;

  /// <summary>
  /// The program's texts, read from Resources.resx.
  /// </summary>
  internal class Resources
  {
    private static ResourceManager resourceMan;

    internal static ResourceManager ResourceManager
    {
      get
      {
        if (resourceMan == null)
        {
          resourceMan = new ResourceManager("RENVAFEN.Properties.Resources", typeof(Resources).Assembly);
        }
        return resourceMan;
      }
    }

    internal static CultureInfo Culture { get; set; }

    /// <summary>
    /// Looks up a localized string like "The value {1} is not allowed for {0}; it must lie between {2} and {3}.".
    /// </summary>
    internal static string MSG_ILLEGAL_VALUE
    {
      get { return ResourceManager.GetString("MSG_ILLEGAL_VALUE", Culture); }
    }
  }
}
