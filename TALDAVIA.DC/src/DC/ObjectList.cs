using System;
using System.ComponentModel;

namespace TALDAVIA.DC {
  /// <summary>
  /// This Qlik Sense compatible implementation is a one off and not very efficient due to excessive copying and
  /// not using a hash. A specialized tag parameter would perform better and use less memory although using an
  /// integer index. An index to an object is not persistant between updates.
  /// Most likely a design error not to use the methods of Parameter
  /// </summary>
  /// <typeparam name="T">Must be IComparable</typeparam>
  public class ObjectList<T> : Parameter, IParameter {
    protected BindingList<T> _list = new BindingList<T>();
    /// <summary>
    /// Through IParameter, Default is the backing list itself, not a copy; callers that change it
    /// change the list in place.
    /// </summary>
    object IParameter.Default {
      get {
        return _list;
      }
      set {
        // Only a BindingList<T> is accepted; any other value, including null, throws
        // InvalidOperationException.
        if(!(value is BindingList<T>)) {
          throw new InvalidOperationException();
        }
        _list = value as BindingList<T>;
      }
    }
    object IParameter.Value {
      get {
        return Value;
      }
      set {
        Value = value;
      }
    }
    /// <summary>
    /// This bypasses the index lookup in Parameter.ValueString and always returns Value.ToString().
    /// </summary>
    string IParameter.ValueString {
      get {
        if(Value == null) {
          return String.Empty;
        }
        return Value.ToString();
      }
    }

    int IParameter.IndexOf(object value) {
      string s;
      // Strings and T values are both matched by their ToString text, so two items with the same
      // text resolve to the first index.
      if (value is string s1) {
        s = s1;
      }
      else if (value is T) {
        s = value.ToString();
      }
      else {
        // Null or any other type throws ArgumentException instead of returning -1.
        throw new ArgumentException();
      }
      for (int idx = 0; idx < _list.Count; idx++) {
        if(s.Equals(_list[idx].ToString())) {
          return idx;
        }
      }
      return -1;
    }
    protected BindingList<string> DimensionList = new BindingList<string>();
  }
}
