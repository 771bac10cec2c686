/*
 * Holds one coloured range of the script as start offset, length and syntax kind, as produced by
 * ScriptClassifier.Classify; End is the offset just past the range.
 */
namespace SysaRio
{
    // One coloured piece of the estimate.
    public struct ClassifiedSpan
    {
        public ClassifiedSpan(int start, int length, SyntaxKind kind) : this()
        {
            Start = start;
            Length = length;
            Kind = kind;
        }

        public int Start { get; private set; }
        public int Length { get; private set; }
        public SyntaxKind Kind { get; private set; }
        public int End { get { return Start + Length; } }

        public override string ToString()
        { return Kind + " " + Start + "+" + Length; }
    }
}
