/*
 * Nullable numeric ranges, a min, typical and max triple, and the operators a filter may apply.
 */
namespace GarmeLin.Model
{
    public class MinMaxRange
    {
        public double? Min { get; set; }
        public double? Max { get; set; }
    }

    public class MinTypMax
    {
        public const string DIMENSION_SUBTYPE = "Dimension";

        public double? Min { get; set; }
        public double? Typ { get; set; }
        public double? Max { get; set; }
    }

    public enum MFilterOperator
    {
        Eq,
        Ne,
        Lt,
        Le,
        Gt,
        Ge,
        Ilike,
        Between,
        Allin,
        In
    }
}
