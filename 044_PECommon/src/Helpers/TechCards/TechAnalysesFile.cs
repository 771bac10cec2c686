/*
 * Reads the analyses file of a card index into a TechAnalyses graph and answers which analysis
 * sets belong to a card. Read decrypts and parses the file. It resolves each set's section and
 * listed cards against the TechCardsIndex passed in, builds the analyses with their resources, and
 * fills ByCard as the reverse link from card to sets. ForCard answers from ByCard first, then
 * falls back to matching theme digits and last to the card's section and group. Numeric fields
 * stay as invariant strings: Number parses them for arithmetic and Display turns them into
 * comma-decimal text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using PECore;

namespace PECommon.Helpers.TechCards
{
    // analyses.ctk: the technological analyses belonging to the card index.
    public static class TechAnalysesFile
    {
        public const string FileName = "analyses.ctk";

        /// <summary>
        /// True when the file is in the given directory; Read expects it there, since
        /// File.ReadAllText throws when the file is absent.
        /// </summary>
        public static bool Exists(string directory)
        {
            return File.Exists(Path.Combine(directory, FileName));
        }

        /// <summary>
        /// A missing attribute reads as an empty string, so every string property Read fills is
        /// non-null and can be compared without null checks.
        /// </summary>
        private static string Attr(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            if (attribute == null)
                return string.Empty;

            return attribute.Value;
        }

        public static TechAnalyses Read(string directory, TechCardsIndex index)
        {
            // The whole file is read, decrypted and parsed at once, and only the root's Set
            // children are used.
            XElement root = XDocument.Parse(EncryptionHelper.Decrypt(File.ReadAllText(Path.Combine(directory, FileName)))).Root;
            TechAnalyses result = new TechAnalyses();

            // Card Id and section Code must each be unique across the index, because ToDictionary
            // throws on a duplicate key.
            Dictionary<string, TechCardInfo> cards = index.Cards.ToDictionary(c => c.Id);
            Dictionary<string, TechSection> sections = index.Modules.SelectMany(m => m.Sections).ToDictionary(s => s.Code);

            foreach (XElement element in root.Elements("Set"))
            {
                TechSection section;
                // An unknown or empty section code leaves section null, so Section is null while
                // SectionCode keeps the raw text. CountInSection relies on the object and
                // SetsOfGroup on the code.
                sections.TryGetValue(Attr(element, "Section"), out section);

                // Index is the set's position in result.Sets, because it is taken before the set
                // is appended at the end of this loop.
                TechAnalysisSet set = new TechAnalysisSet
                {
                    Index = result.Sets.Count,
                    Code = Attr(element, "Code"),
                    Digits = Attr(element, "Digits"),
                    Name = Attr(element, "Name"),
                    SectionCode = Attr(element, "Section"),
                    GroupCode = Attr(element, "Group"),
                    Theme = Attr(element, "Theme"),
                    Currency = Attr(element, "Currency"),
                    Section = section,
                    WorkPercent = Attr(element, "Work"),
                    MaterialsPercent = Attr(element, "Materials"),
                    MechanizationPercent = Attr(element, "Mechanization"),
                    ServicesPercent = Attr(element, "Services")
                };

                // Cards holds card ids separated by spaces. Ids not found in the index are
                // dropped, so a set can end up with no cards, which OtherInGroup treats as
                // unallocated.
                foreach (string id in Attr(element, "Cards").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    TechCardInfo card;
                    if (cards.TryGetValue(id, out card))
                        set.Cards.Add(card);
                }

                foreach (XElement item in element.Elements("A"))
                {
                    int number;
                    // A missing or non-integer Nn falls back to the 1-based position: the third A
                    // element without a valid Nn gets Number 3.
                    TechAnalysis analysis = new TechAnalysis
                    {
                        Set = set,
                        Number = int.TryParse(Attr(item, "Nn"), out number) ? number : set.Analyses.Count + 1,
                        Code = Attr(item, "Code"),
                        Name = Attr(item, "Name"),
                        Unit = Attr(item, "Unit"),
                        TimeNorm = Attr(item, "Nvr"),
                        Price = Attr(item, "Price"),
                        Work = Attr(item, "Work"),
                        Materials = Attr(item, "Materials"),
                        Mechanization = Attr(item, "Mechanization"),
                        Services = Attr(item, "Services"),
                        Additional = Attr(item, "Additional")
                    };

                    // The branch is written as "code|name".
                    string branch = Attr(item, "Branch");
                    // Only the first bar splits: "12|Walls" gives code "12" and name "Walls",
                    // while "Walls" gives an empty code and the whole text as the name.
                    int bar = branch.IndexOf('|');
                    analysis.BranchCode = bar >= 0 ? branch.Substring(0, bar) : string.Empty;
                    analysis.BranchName = bar >= 0 ? branch.Substring(bar + 1) : branch;

                    // R elements become resources in file order, and all their values are kept as
                    // raw strings.
                    foreach (XElement resource in item.Elements("R"))
                    {
                        analysis.Resources.Add(new TechAnalysisResource
                        {
                            Kind = Attr(resource, "Kind"),
                            Code = Attr(resource, "Code"),
                            Name = Attr(resource, "Name"),
                            Unit = Attr(resource, "Unit"),
                            Norm = Attr(resource, "Norm"),
                            K = Attr(resource, "K"),
                            Price = Attr(resource, "Price"),
                            Value = Attr(resource, "Value")
                        });
                    }

                    set.Analyses.Add(analysis);
                }

                // ByCard is the reverse of set.Cards: each card collects the sets that list it, in
                // file order, so ForCard can answer by card without scanning all sets.
                foreach (TechCardInfo card in set.Cards)
                {
                    List<TechAnalysisSet> owned;
                    if (!result.ByCard.TryGetValue(card, out owned))
                    {
                        owned = new List<TechAnalysisSet>();
                        result.ByCard.Add(card, owned);
                    }
                    owned.Add(set);
                }

                result.Sets.Add(set);
            }

            return result;
        }

        // The values are stored with an invariant decimal point.
        public static double Number(string value)
        {
            // NumberStyles.Float allows no thousands separator, so "12.5" gives 12.5 while "12,5"
            // or an empty string gives 0.
            double result;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return 0d;

            return result;
        }

        /// <summary>
        /// Every dot is replaced, not only a decimal one, e.g. "12.5" becomes "12,5". A null value
        /// becomes an empty string.
        /// </summary>
        public static string Display(string value)
        {
            return (value ?? string.Empty).Replace('.', ',');
        }
    }

    /// <summary>
    /// Result of Read: all sets in file order plus the card-to-sets map. Both collections are
    /// created here and never replaced.
    /// </summary>
    public class TechAnalyses
    {
        public TechAnalyses()
        {
            Sets = new List<TechAnalysisSet>();
            ByCard = new Dictionary<TechCardInfo, List<TechAnalysisSet>>();
        }

        public List<TechAnalysisSet> Sets { get; private set; }
        public Dictionary<TechCardInfo, List<TechAnalysisSet>> ByCard { get; private set; }

        /// <summary>
        /// Recomputed on every call by summing the analyses of all sets.
        /// </summary>
        public int Count { get { return Sets.Sum(s => s.Analyses.Count); } }

        // How many analyses the sets of one section contain.
        public int CountInSection(TechSection section)
        {
            // Compares by reference, so only sets whose section resolved to this very TechSection
            // object count. Sets with an unresolved section match only a null argument.
            return Sets.Where(s => ReferenceEquals(s.Section, section)).Sum(s => s.Analyses.Count);
        }

        // The analysis sets of a card: the sets the classifier allocated to the
        // card, or those of the card's theme, or of its group.
        public List<TechAnalysisSet> ForCard(TechCardInfo card, ref TechSetsTier tier)
        {
            List<TechAnalysisSet> owned;
            // A card mapped to an empty list falls through to the theme and group tiers.
            if (ByCard.TryGetValue(card, out owned) && owned.Count > 0)
            {
                // A set whose task number differs from the card's makes the
                // allocation a chosen one rather than the card's own.
                Match task = System.Text.RegularExpressions.Regex.Match(card.Code ?? string.Empty, @"T[KК]\s*(\d+)");
                // Example: card task digits 12 and a set code carrying 15 give Chosen. A set code
                // without digits after the marker leaves agreement unchanged, and a card code
                // without a task number always gives Own.
                bool agrees = true;

                if (task.Success)
                {
                    foreach (TechAnalysisSet set in owned)
                    {
                        Match num = System.Text.RegularExpressions.Regex.Match(set.Code, @"ТК(\d+)");
                        if (num.Success && num.Groups[1].Value != task.Groups[1].Value)
                            agrees = false;
                    }
                }

                tier = agrees ? TechSetsTier.Exact : TechSetsTier.Chosen;
                return owned;
            }

            // The theme is read as two digit pairs before the marker, with spaces allowed. For
            // example, 03 and 07 give "0307", which is compared with each set's Digits.
            Match theme = System.Text.RegularExpressions.Regex.Match(card.Code ?? string.Empty, @"(\d\d)\s*(\d\d)\s*T[KК]");
            if (theme.Success)
            {
                // If no set of the theme matches, the card's group takes over.
                string digits = theme.Groups[1].Value + theme.Groups[2].Value;
                List<TechAnalysisSet> sameDigits = Sets.Where(s => s.Digits == digits).ToList();
                if (sameDigits.Count > 0)
                {
                    tier = TechSetsTier.Theme;
                    return sameDigits;
                }
            }

            // This is the last resort and can return an empty list when the card has no group code
            // or no set matches.
            tier = TechSetsTier.Group;
            return SetsOfGroup(card).ToList();
        }

        // Sample sets of the card's group that no other card allocated to itself.
        public List<TechAnalysisSet> OtherInGroup(TechCardInfo card, IList<TechAnalysisSet> shown)
        {
            // shown.Contains compares by reference, since TechAnalysisSet does not override
            // Equals, so only the very set objects already shown are excluded.
            return SetsOfGroup(card).Where(s => s.Cards.Count == 0 && !shown.Contains(s)).ToList();
        }

        private IEnumerable<TechAnalysisSet> SetsOfGroup(TechCardInfo card)
        {
            // An empty group code yields no sets at all. Otherwise both section code and group
            // code must match, so equal group codes in other sections are not mixed in.
            string group = card.Group.Code;
            if (string.IsNullOrEmpty(group))
                return Enumerable.Empty<TechAnalysisSet>();

            return Sets.Where(s => s.SectionCode == card.Section.Code && s.GroupCode == group);
        }
    }

    /// <summary>
    /// One Set element: its header attributes as raw strings, the resolved section, the cards that
    /// list it and its analyses in file order.
    /// </summary>
    public class TechAnalysisSet
    {
        public TechAnalysisSet()
        {
            Cards = new List<TechCardInfo>();
            Analyses = new List<TechAnalysis>();
        }

        public int Index { get; set; }
        public string Code { get; set; }
        public string Digits { get; set; }
        public string Name { get; set; }
        public string SectionCode { get; set; }
        public string GroupCode { get; set; }
        public string Theme { get; set; }
        public string Currency { get; set; }
        public TechSection Section { get; set; }
        public string WorkPercent { get; set; }
        public string MaterialsPercent { get; set; }
        public string MechanizationPercent { get; set; }
        public string ServicesPercent { get; set; }
        public List<TechCardInfo> Cards { get; private set; }
        public List<TechAnalysis> Analyses { get; private set; }
    }

    /// <summary>
    /// One A element. Set points back to the owning set, so an analysis reached on its own still
    /// leads to its section and currency.
    /// </summary>
    public class TechAnalysis
    {
        public TechAnalysis()
        {
            Resources = new List<TechAnalysisResource>();
        }

        public TechAnalysisSet Set { get; set; }
        public int Number { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string TimeNorm { get; set; }
        public string Price { get; set; }
        public string Work { get; set; }
        public string Materials { get; set; }
        public string Mechanization { get; set; }
        public string Services { get; set; }
        public string Additional { get; set; }
        public string BranchCode { get; set; }
        public string BranchName { get; set; }
        public List<TechAnalysisResource> Resources { get; private set; }
    }

    public class TechAnalysisResource
    {
        public string Kind { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string Norm { get; set; }
        public string K { get; set; }
        public string Price { get; set; }
        public string Value { get; set; }
    }
}
