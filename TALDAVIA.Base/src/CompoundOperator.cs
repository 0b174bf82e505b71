/*
 * Compound operators join two query parts by string concatenation, so each side renders through
 * its own ToString, and a null side contributes an empty string.
 */
namespace TALDAVIA.Base.DynamicSQL
{
    public abstract class CompoundOperator
    {
        public object Source { get; set; }
        public object Target { get; set; }

        protected CompoundOperator()
        {
        }
    }

    public class Intersect : CompoundOperator
    {
        public override string ToString()
        {
            return Source + " INTERSECT " + Target;
        }
    }

    public class Except : CompoundOperator
    {
        public override string ToString()
        {
            return Source + " EXCEPT " + Target;
        }
    }
}
