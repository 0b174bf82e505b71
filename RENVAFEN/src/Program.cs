namespace RENVAFEN
{
  using System;
  using System.Windows.Forms;

  using DC.GUI;

  internal static class Program
  {
    /// <summary>
    /// Start the wizard on its first page; errors nothing else catches are shown.
    /// </summary>
    [STAThread]
    private static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.ThreadException += (sender, e) => OblaNix.ShowError(e.Exception.Message, e.Exception);
      Application.Run(new RENVAFEN(Application.StartupPath).Start());
    }
  }
}
