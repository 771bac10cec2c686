/*
 * Plain catalogue models for steel materials, grades, profile families and profiles. Apart from
 * the dimension lookup, they only hold values set by their users.
 */
using System;
using System.Collections.Generic;

namespace EldaDor
{
    // Модели на библиотеката със стомани: материали, марки, семейства профили и профили.

    public sealed class SteelMaterial
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public double Density { get; set; }
    }

    public sealed class SteelGrade
    {
        public string Name { get; set; }
        public string Material { get; set; }
        public string Standard { get; set; }
        public string Use { get; set; }
    }

    public sealed class SteelFamily
    {
        public SteelFamily()
        {
            Prefixes = new List<string>();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Group { get; set; }
        public string Shape { get; set; }
        public string Standard { get; set; }
        /// <summary>
        /// Created in the constructor and not replaceable, so it is never null; callers add entries
        /// to the existing list.
        /// </summary>
        public List<string> Prefixes { get; private set; }
        public string Notes { get; set; }
        public int Order { get; set; }
        public bool IsUser { get; set; }
    }

    public sealed class SteelProfile
    {
        public SteelProfile()
        {
            Aliases = new List<string>();
            // Dimension keys are compared case-sensitively.
            Dimensions = new Dictionary<string, double>(StringComparer.Ordinal);
        }

        // Каталогови данни: семейството, името и размерите.
        public SteelFamily Family { get; set; }
        public string FamilyId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Created once in the constructor with a private setter, so it is never null.
        /// </summary>
        public List<string> Aliases { get; private set; }
        public Dictionary<string, double> Dimensions { get; private set; }

        public double Area { get; set; }
        public double Mass { get; set; }
        public double Surface { get; set; }
        public bool IsUser { get; set; }

        /// <summary>
        /// A missing key gives 0, so an absent dimension can't be told apart from a zero one; a
        /// null key throws, as in any Dictionary.
        /// </summary>
        public double Dimension(string key)
        {
            double value;
            return Dimensions.TryGetValue(key, out value) ? value : 0d;
        }
    }
}
