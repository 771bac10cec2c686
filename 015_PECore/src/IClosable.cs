/*
 * Exposes a settable Close action that callers can invoke or replace.
 */
using System;

namespace PECore
{
    public interface IClosable
    {
        Action Close { get; set; }
    }
}
