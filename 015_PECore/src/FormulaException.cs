/*
 * A formula that FormulaParser cannot read: the message and the zero-based character offset in
 * the formula text where the fault was found.
 */
using System;

namespace PECore
{
    public class FormulaException : Exception
    {
        public int Position { get; private set; }

        public FormulaException(string message, int position)
            : base(message)
        {
            Position = position;
        }
    }
}
