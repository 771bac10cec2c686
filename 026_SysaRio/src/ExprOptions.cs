namespace SysaRio
{
    /// <summary>
    /// Fixed flag sets that steer expression parsing. All setters are private, so only the static
    /// presets below exist.
    /// </summary>
    internal sealed class ExprOptions
    {
        public bool StopAtInWord { get; private set; }

        /// <summary>
        /// Default sets only AllowOt, leaving every other flag false.
        /// </summary>
        public static readonly ExprOptions Default = new ExprOptions
        {
            AllowOt = true
        };
        public static readonly ExprOptions NoOt = new ExprOptions { AllowOt = false };
        public static readonly ExprOptions AggregateHead = new ExprOptions
        {
            AllowOt = false,
            CountIsField = true
        };
        public static readonly ExprOptions Projection = new ExprOptions
        {
            AllowOt = false,
            InProjection = true
        };
        public static readonly ExprOptions StopAtIn = new ExprOptions
        {
            AllowOt = true,
            StopAtInWord = true
        };
        public static readonly ExprOptions ProjectionNested = new ExprOptions
        {
            AllowOt = true,
            InProjection = true,
            AggregateMayHaveOt = true
        };

        public bool AllowOt { get; private set; }
        public bool InProjection { get; private set; }
        public bool CountIsField { get; private set; }
        public bool AggregateMayHaveOt { get; private set; }

        /// <summary>
        /// Inside a projection, nested expressions switch to ProjectionNested, which also sets
        /// AllowOt and AggregateMayHaveOt. Elsewhere they use Default, whatever the current preset.
        /// </summary>
        public ExprOptions Nested { get { return InProjection ? ProjectionNested : Default; } }
    }
}
