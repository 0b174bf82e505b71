/*
 * Column carries a value alongside the name and alias kept by Identifier, and the value defaults
 * to an empty string when none is given. ComputedColumn answers Name with its stored expression.
 * ConstantColumn keeps the value given at construction by ignoring later assignments.
 */
using System;

namespace TALDAVIA.Base.DynamicSQL
{
    /// <summary>
    /// DTO to a database column.
    /// </summary>
    public class Column : Identifier
    {
        /// <summary>
        /// Value of the Column
        /// </summary>
        public virtual object Value { get { return _value; } set { _value = value; } }
        private object _value = String.Empty;

        public Column() : base()
        {
        }


        /// <summary>
        /// Chains with an empty alias and an empty-string value, so Value starts as an empty string
        /// rather than null.
        /// </summary>
        public Column(string name)
            : this(name, string.Empty, string.Empty)
        {

        }

        public Column(string name, string alias)
            : this(name, alias, string.Empty)
        {

        }
        public Column(string name, string alias, object value)
            : base(name, alias)
        {
            // Writes the field directly rather than through the virtual Value setter, which is why
            // ConstantColumn can still receive its value here.
            _value = value;
        }
        public Column(Identifier identifier)
            : base(identifier)
        {
        }

        /// <summary>
        /// Not practical for CRUD operations where we need to mutate it.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static implicit operator Column(string name)
        {
            return new Column(name);
        }
    }

    public class ComputedColumn : Column
    {
        public override string Name
        {
            // Reading Name returns the computation expression rather than the empty name passed to
            // the base constructor.
            get { return _computation; }
            set { _computation = value; }
        }
        private string _computation = string.Empty;

        public ComputedColumn()
        {
        }

        public ComputedColumn(string computation, string alias)
            : base(string.Empty, alias)
        {
            _computation = computation;
        }
    }

    public class ConstantColumn : Column
    {
        public override object Value { get { return base.Value; } set { /* INTERNALLY READONLY. */ } }

        public ConstantColumn() : base()
        {
            
        }
        public ConstantColumn(string name, string alias, object value) : base(name, alias, value)
        {
        }
    }
}
