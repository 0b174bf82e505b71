using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace TALDAVIA.DC {
  /// <summary>
  /// Parameter is the templatized node for the parameter tree
  /// </summary>
  [DebuggerDisplay("{Name}={ValueString}")]
  public class Parameter : IParameter {
    /// <summary>
    /// The unique key of Name is case insensitive.
    /// </summary>
    public string Name { get; set; }
    private object _value;
    /// <summary>
    /// Value is used to hold the current value which can be a string, integer
    /// index to the allowed values list (see Default and Minimum, Maximum) and
    /// date or boolean
    /// </summary>
    public object Value {
      // Reads bypass OnUpdate; only the setter notifies, so changes made through the field stay
      // silent.
      get { return _value; }
      set {
        _value = value;
        // The callback runs after the new value is stored, so a handler reading Value sees the new
        // value; a null callback is simply skipped.
        if (OnUpdate != null) {
          OnUpdate(this);
        }
      }
    }
    /// <summary>
    /// Default is is the default value which must be of the same type as Value
    /// If the parameter involves an allowed list of values (strings, date, period,
    /// dimensions). they are placed here as lists.
    /// </summary>
    public object Default { get; set; }
    /// <summary>
    /// Short description
    /// </summary>
    public string Description { get; set; }
    /// <summary>
    /// Name suitable for UI but not for storage
    /// </summary>
    public string DisplayName { get; set; }
    /// <summary>
    /// Parameters can be collected in groups or classes of similar criteria
    /// </summary>
    public string Group { get; set; }
    /// <summary>
    /// Describes the variant (VT_...). Note, in qlikview the type was determined by the use of value. See metadata
    /// </summary>
    public ParameterType Type { get; set; }
    /// <summary>
    /// A typedef of the underlying datalayers
    /// </summary>
    public ParameterScope Scope { get; set; }
    public SelectionFlags Selection { get; set; }
    /// <summary>
    /// Determine if the parameter may be left empty.
    /// </summary>
    public bool Optional { get; set; }
    /// <summary>
    /// If a QlikSense object, the tag of the qlik sense object
    /// </summary>
    public string Tag { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsVisible { get; set; }
    public object SystemObject { get; set; }

    /// <summary>
    /// Returns the string representation of value (QlikSense, Excel)
    /// </summary>
    public string ValueString {
      get {
        // A null Value gives an empty string rather than throwing, before any type-based cast is
        // tried.
        if(Value == null) {
          return string.Empty;
        }
        switch(Type) {
          case ParameterType.StringList:
          case ParameterType.Dimension: 
            // For list types Value must be a boxed int and Default an IList<string>; another type
            // throws InvalidCastException, and an index outside the list throws
            // ArgumentOutOfRangeException.
            int index = (int)Value;
            return ((IList<string>)Default)[index];
          case ParameterType.DateTime:
            // Dates are written as yyyy-MM-dd with the invariant culture, for example 2024-03-05,
            // so the text does not vary with the current culture.
            return ((DateTime)Value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
          default:
            return Value.ToString();
        }
      }
    }
    /// <summary>
    /// Get or set a callback function to make changes to dependencies "just-in-time".
    /// This delegate should be used only for implementing the user interface since
    /// storage is potentially shared over multiple sessions.
    /// </summary>
    public ParameterUpdate OnUpdate { get; set; }

    /// <summary>
    /// Global read-only empty parameter start up value
    /// </summary>
    public static readonly Parameter Empty = new Parameter();
    /// <summary>
    /// Only the shared Empty instance counts as empty; a fresh Parameter with the same empty values
    /// still returns false.
    /// </summary>
    public bool IsEmpty => ReferenceEquals(this, Empty);

    /// <summary>
    /// Every string starts empty rather than null, so Find and ValueString can call members on them
    /// without null checks.
    /// </summary>
    public Parameter() {
      Name = string.Empty;
      _value = string.Empty;
      Type = ParameterType.String;
      Scope = ParameterScope.Unknown;
      Selection = SelectionFlags.Empty;
      Default = string.Empty;
      Description = string.Empty;
      DisplayName = string.Empty;
      Group = string.Empty;
      Tag = string.Empty;
      IsEnabled = true;
      IsVisible = true;
    }

    public IParameter Clone() {
      // MemberwiseClone copies references, so the clone shares the Default list, the boxed Value,
      // SystemObject and the OnUpdate delegate with the source.
      return (IParameter)MemberwiseClone();
    }
    public int IndexOf(object arg) {
      return -1;
    }
    public void Refresh(object arg) {
    }

    /// <summary>
    /// The first match wins, compared ordinally and ignoring case; Empty is returned instead of
    /// null when nothing matches. A parameter with a null Name throws.
    /// </summary>
    public static IParameter Find(IEnumerable<IParameter> parameters, string name) {
      foreach(var parameter in parameters) {
        if(parameter.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
          return parameter;
        }
      }
      return Empty;
    }
    /// <summary>
    /// Only the first parameter of the given type is returned, so later parameters of the same type
    /// cannot be reached through this overload.
    /// </summary>
    public static IParameter Find(IEnumerable<IParameter> parameters, ParameterType type) {
      foreach(var parameter in parameters) {
        if(parameter.Type.Equals(type)) {
          return parameter;
        }
      }
      return Empty;
    }

    public static bool SelectParameter(EntitySelectionFlags entity, IParameter parameter) {
      return true;
    }
  }
}
