/*
 * Holds file-selection settings as plain auto-properties behind IParameterFileName; nothing
 * validates them, so each keeps its type default (null, 0 or false) until assigned.
 */
namespace TALDAVIA.DC {
  public class ParameterFileName : IParameterFileName {
    public string FileName { get; set; }
    public string Filter { get; set; }
    public int FilterIndex { get; set; }
    public string InitialDirectory { get; set; }
    public bool ReadOnlyChecked { get; set; }
    public bool RestoreDirectory { get; set; }
    public bool ShowReadOnly { get; set; }
    public string Title { get; set; }
    public bool ValidateNames { get; set; }
  }
}
