/*
 * Tests the reading of a tech-card library from a folder. The index, the card files, the analyses
 * file and the search file are all XML text encrypted with EncryptionHelper. The first test writes
 * a small library and reads it back through TechCardsFile, TechAnalysesFile and TechSearch. It
 * checks the card hierarchy, the content blocks, the analysis sets with their tier, and the search
 * hits and snippets. The second test runs the same reads over the sample library in the program
 * project's content folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using PECommon.Helpers.TechCards;
using PECore;
using Xunit;

namespace ProjectEstimator.Tests.PECommon
{
    public class TechCardsTests
    {
        /// <summary>
        /// Creates subfolders such as "cards/" first. The XML text is stored encrypted, the form
        /// that every reader here takes.
        /// </summary>
        private static void Write(string directory, string name, XElement root)
        {
            string path = Path.Combine(directory, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, EncryptionHelper.Encrypt(root.ToString()));
        }

        /// <summary>
        /// Terms come from TechSearch.Tokens, so they are split the library's own way, and Distinct
        /// keeps one F per term. D is 0, so each term points at the first Doc element added to the
        /// index.
        /// </summary>
        private static XElement Forms(string text, int mask)
        {
            return new XElement("Index", TechSearch.Tokens(text).Distinct().Select(t =>
                new XElement("F", new XAttribute("T", t), new XElement("P", new XAttribute("D", 0), new XAttribute("M", mask), new XAttribute("I", 65535)))));
        }

        [Fact]
        public void CardLibraryIsReadAndSearchFindsTheCard()
        {
            string directory = Path.Combine(Path.GetTempPath(), "pe-techcards-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The nesting runs Module, Section, Group, Theme, Card, and the card's File
                // attribute is a path relative to the library folder.
                Write(directory, TechCardsFile.IndexFileName, new XElement("Index", new XAttribute("Title", "Техкарти"),
                    new XElement("Module", new XAttribute("Code", "1"), new XAttribute("Name", "Строителство"),
                        new XElement("Section", new XAttribute("Code", "03"), new XAttribute("Name", "БЕТОННИ РАБОТИ"),
                            new XElement("Group", new XAttribute("Code", "07"), new XAttribute("Name", "Кофраж"),
                                new XElement("Theme", new XAttribute("Code", "0307"), new XAttribute("Name", "Стени"),
                                    new XElement("Card", new XAttribute("Id", "c1"), new XAttribute("Code", "03 07 TK 12"),
                                        new XAttribute("Name", "Кофраж на стени"), new XAttribute("File", "cards/c1.ctk"),
                                        new XElement("Description", "Едроплощен кофраж"))))))));
                Write(directory, "cards/c1.ctk", new XElement("Card",
                    new XElement("Chapter", new XAttribute("Number", "2"), new XAttribute("Title", "ИЗПЪЛНЕНИЕ"),
                        new XElement("P", new XAttribute("Kind", "List"), "Бетонирането започва след проверка на кофража."),
                        new XElement("Table", new XElement("Row", new XElement("Cell", "Помпа"), new XElement("Cell", "1 бр"))))));
                // The set names card c1 in Cards, and its Digits match the theme code. The price
                // is text ("25.50").
                Write(directory, TechAnalysesFile.FileName, new XElement("Analyses",
                    new XElement("Set", new XAttribute("Code", "ТК12"), new XAttribute("Digits", "0307"), new XAttribute("Section", "03"),
                        new XAttribute("Group", "07"), new XAttribute("Cards", "c1"),
                        new XElement("A", new XAttribute("Nn", "1"), new XAttribute("Name", "Кофраж на стени"), new XAttribute("Price", "25.50"),
                            new XElement("R", new XAttribute("Kind", "tr"), new XAttribute("Norm", "0.8"))))));
                // Two indexes with the same terms, one of Kind Cards pointing at c1 and one of
                // Kind Analyses pointing at "0.1".
                XElement cards = Forms("Кофраж на стени", 1);
                cards.Add(new XAttribute("Kind", "Cards"), new XElement("Doc", new XAttribute("Id", "c1")));
                XElement analyses = Forms("Кофраж на стени", 1);
                analyses.Add(new XAttribute("Kind", "Analyses"), new XElement("Doc", new XAttribute("Id", "0.1")));
                Write(directory, TechSearch.FileName, new XElement("Search", cards, analyses));

                TechCardsIndex index = TechCardsFile.ReadIndex(directory);
                TechCardInfo card = index.Cards.Single();
                Assert.Equal("Кофраж", card.Group.Name);
                Assert.Equal("БЕТОННИ РАБОТИ", card.Section.Name);

                TechCardDocument document = TechCardsFile.ReadCard(index, card);
                Assert.Equal(TechBlockKind.ListItem, document.Chapters[0].Blocks[0].Kind);
                // A table row is turned into one line, with its cells joined by " | ".
                Assert.Equal("Помпа | 1 бр", TechSearch.CardLines(document)[3]);

                TechAnalyses sets = TechAnalysesFile.Read(directory, index);
                // The tier goes in as Group and comes back Exact, because the set lists this
                // card's Id.
                TechSetsTier tier = TechSetsTier.Group;
                Assert.Equal("ТК12", sets.ForCard(card, ref tier).Single().Code);
                Assert.Equal(TechSetsTier.Exact, tier);
                // Number turns the stored "25.50" into 25.5.
                Assert.Equal(25.5, TechAnalysesFile.Number(sets.Sets[0].Analyses[0].Price));

                TechSearch search = TechSearch.Read(directory);
                // "кофраж" is found exactly and "стен" as a prefix of the last word typed.
                List<TechHit> hits = search.Search(TechSearch.QueryTerms("кофраж сте"), false);
                // The hit's Doc is a position in CardDocs, which gives the card's Id.
                Assert.Equal("c1", search.CardDocs[hits.Single().Doc]);
                Assert.True(hits[0].All);
                // With true, the search runs over the analyses index, so the same term leads to
                // the analysis "0.1".
                Assert.Equal("0.1", search.AnalysisDocs[search.Search(TechSearch.QueryTerms("стени"), true).Single().Doc]);
                Assert.Empty(search.Search(TechSearch.QueryTerms("покрив"), false));

                string chapter = null;
                // The query term "бетониране" is the start of "Бетонирането", and the whole word
                // is marked. The chapter, passed by ref, comes back as "2. Изпълнение", rebuilt
                // from the uppercase title.
                string snippet = TechSearch.Snippet(TechSearch.CardLines(document), TechSearch.QueryTerms("бетониране"), 120, ref chapter);
                Assert.Equal("2. Изпълнение", chapter);
                Assert.StartsWith(TechSearch.MarkStart + "Бетонирането" + TechSearch.MarkEnd, snippet);
            }
            finally
            {
                if (Directory.Exists(directory)) Directory.Delete(directory, true);
            }
        }

        /// <summary>
        /// CallerFilePath fills in this source file's path when it is compiled, so the folder
        /// resolves within the source tree, not the build output.
        /// </summary>
        private static string SourceFolder([CallerFilePath] string path = null) => Path.GetDirectoryName(path);

        [Fact]
        public void SampleLibraryShippedWithTheProgramFindsItsCard()
        {
            // The library that 016 copies to <program>\Content\TechCards.
            string directory = Path.Combine(SourceFolder(), "..", "..", "..", "016_ProjectEstimator", "Content", "TechCards");

            TechCardsIndex index = TechCardsFile.ReadIndex(directory);
            TechSearch search = TechSearch.Read(directory);
            // Single requires that the query hits exactly one card in the sample library.
            string id = search.CardDocs[search.Search(TechSearch.QueryTerms("зидария тухли"), false).Single().Doc];

            TechCardInfo card = index.Cards.Single(c => c.Id == id);
            Assert.NotEmpty(TechCardsFile.ReadCard(index, card).Chapters);
            // The tier starts at Group again, because ForCard reads and changes it.
            TechSetsTier tier = TechSetsTier.Group;
            Assert.NotEmpty(TechAnalysesFile.Read(directory, index).ForCard(card, ref tier));
        }
    }
}
