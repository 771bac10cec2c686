/*
 * A field a formula may read, as FormulaParser.GetFields lists it: the property name, its type
 * and the kind a formula sees it as (number, text or yes/no).
 */
using System;

namespace PECore
{
    public class FormulaField
    {
        public string Name { get; set; }

        public Type Type { get; set; }

        public string Kind { get; set; }
    }
}
