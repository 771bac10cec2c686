/*
 * Signals content that breaks the expected file structure, with a message and optionally the
 * underlying exception.
 */
using System;

namespace VelsaVo
{
    public class XdbFormatException : Exception
    {
        public XdbFormatException(string message) : base(message) { }
        public XdbFormatException(string message, Exception innerException) : base(message, innerException) { }
    }
}
