/*
 * Exposes one read-only Delegate through the Target property.
 */
using System;

namespace PECore
{
    public interface IDelegateReference
    {
        Delegate Target { get; }
    }
}
