/*
 * Describes one card and its place in the tree. Group, Section and Module are not stored but
 * followed through Theme, so Theme must be set before any of them is read.
 */
using System.Text.RegularExpressions;

namespace PECommon.Helpers.TechCards
{
    // The place of one technological card in the tree: module, section,
    // group and theme.
    public class TechCardInfo
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string File { get; set; }
        public bool IsPdf { get; set; }

        public TechTheme Theme { get; set; }
        public int Position { get; set; }

        public TechGroup Group { get { return Theme.Group; } }
        public TechSection Section { get { return Theme.Group.Section; } }
        public TechModule Module { get { return Theme.Group.Section.Module; } }
    }
}
