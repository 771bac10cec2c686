/*
 * Tests GroupsBuilder, which reads a root folder whose subfolders are groups into a GroupsModel. A
 * group takes its name and code from group.info. It loads plain .xdb books and encrypted .cdb
 * books and builds positions with computed prices. It also builds a code index per group and
 * across groups. The second test checks that a material price stored with a decimal point still
 * parses under bg-BG.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using PECommon.Helpers.DataBaseReader;
using PECore;
using PEDataBaseModel;
using VelsaVo;
using Xunit;

namespace ProjectEstimator.Tests.PECommon
{
    public class GroupsBuilderTests
    {
        /// <summary>A book with one branch holding one position: labour 2 h × 10 and material 1.5 × 20.</summary>
        private static XdbDocument Book(string name, string code)
        {
            XdbDocument document = XdbDocument.CreateEmpty(name, "К", "Описание", "Автор", "1");
            // Path "0" makes a branch row, and "0:0" places the position under it. The analysis
            // column holds the two resource records as text built by XdbAnalysisCodec.Format.
            XdbRow branch = XdbRow.CreateFor(XdbSchema.Cmp, true);
            branch.Set(XdbSchema.Path, "0");
            branch.Set(XdbSchema.Name, "Клон");
            XdbRow position = XdbRow.CreateFor(XdbSchema.Cmp, false);
            position.Set(XdbSchema.Path, "0:0");
            position.Set(XdbSchema.Code, code);
            position.Set(XdbSchema.Name, "Позиция " + code);
            position.Set(XdbSchema.Unit, "м3");
            position.Set(XdbSchema.Analysis, XdbAnalysisCodec.Format(new[]
            {
                XdbResourceRecord.Create("Т1", "Бетонджия - 4", "ч.ч.", 2, 1, 10, XdbResourceKind.Work),
                XdbResourceRecord.Create("М1", "Бетон В20", "м3", 1.5, 1, 20, XdbResourceKind.Material)
            }));
            document.Cmp.Rows.Add(branch);
            document.Cmp.Rows.Add(position);
            return document;
        }

        [Fact]
        public void GroupFolderLoadsIntoGroupsBooksAndIndex()
        {
            string root = Path.Combine(Path.GetTempPath(), "pe-groups-" + Guid.NewGuid().ToString("N"));
            try
            {
                string folder = Path.Combine(root, "R1");
                Directory.CreateDirectory(folder);
                // group.info as XdbPublishService writes it: name, code, sub-group code, date.
                File.WriteAllText(Path.Combine(folder, XdbPublishService.GroupInfoFileName),
                    string.Join(XdbPublishService.GroupInfoLineSeparator, "Ремонтни работи", "РЕМ", "РЕМ", "24-05"));
                // The same format is written once as a plain .xdb and once as a .cdb, which is the
                // XML text passed through EncryptionHelper. The text file is not a database, and
                // the group must still come out with exactly two books.
                XdbWriter.WriteFile(Book("Книга 1", "01.01"), Path.Combine(folder, "a.xdb"));
                File.WriteAllText(Path.Combine(folder, "b.cdb"),
                    EncryptionHelper.Encrypt(Encoding.UTF8.GetString(XdbWriter.Write(Book("Книга 2", "02.01")))));
                File.WriteAllText(Path.Combine(folder, "notes.txt"), "не е база");

                GroupsModel groups = new Constructor<GroupsModel, string>().Construct(new GroupsBuilder(), root);

                GroupModel group = groups.GroupsList.Single(g => g.Code == "РЕМ");
                Assert.Equal("Ремонтни работи", group.Name);
                // The books appear in the order of their files, a.xdb before b.cdb.
                Assert.Equal(new[] { "Книга 1", "Книга 2" }, group.DataBases.Select(d => d.Information.Name));

                CMPModel branch = group.DataBases[1].CMP.Single();
                Assert.Equal(RowType.Clone, branch.RowType);
                CMPModel position = branch.Rows.Single();
                Assert.Equal("02.01", position.Code);
                // Direct 20 + 30, additional 80% and 10% of the database: 16 + 3.
                Assert.Equal(50, position.Analisys.Price, 6);
                // The price with additions, 50 + 16 + 3 = 69, is carried by the position and by
                // its entry in the index.
                Assert.Equal(69, position.Price, 6);
                Assert.Equal(ResourceType.Work, position.Analisys.Resources[0].Type);

                // The group index lists codes in book order. The entry in the index across groups
                // names the group's code and name as BookCode and BookDescription.
                Assert.Equal(new[] { "01.01", "02.01" }, group.IndexDataBase.CMP.Select(r => r.Code));
                IndexedCMPModel indexed = groups.IndexDataBase.CMP.Single(r => r.Code == "02.01");
                Assert.Equal("РЕМ", indexed.BookCode);
                Assert.Equal("Ремонтни работи", indexed.BookDescription);
                Assert.Equal(69, indexed.Price, 6);
            }
            finally
            {
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }

        [Fact]
        public void MaterialPriceParsesUnderBulgarianCulture()
        {
            string root = Path.Combine(Path.GetTempPath(), "pe-groups-" + Guid.NewGuid().ToString("N"));
            // The current culture is kept for the finally block, because the test changes a
            // process-wide setting.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // bg-BG uses a decimal comma, while the stored price "0.45" uses a point.
                // UnitPrice must come out in a form that double.Parse reads back as 0.45 under
                // this culture.
                CultureInfo.CurrentCulture = new CultureInfo("bg-BG");
                Directory.CreateDirectory(Path.Combine(root, "R1"));
                XdbDocument book = Book("Книга 1", "01.01");
                XdbRow material = XdbRow.CreateFor(XdbSchema.Materials, false);
                material.Set(XdbSchema.Path, "0");
                material.Set(XdbSchema.Code, "М1");
                material.Set(XdbSchema.Price, "0.45");
                book.Materials.Rows.Add(material);
                XdbWriter.WriteFile(book, Path.Combine(root, "R1", "a.xdb"));

                GroupsModel groups = new Constructor<GroupsModel, string>().Construct(new GroupsBuilder(), root);

                // IndexViewModel's "Добави" and "Копирай" read the price back with double.Parse.
                MaterialModel read = groups.GroupsList.Single(g => g.Code == "R1").DataBases[0].Materials.Single();
                Assert.Equal(0.45, double.Parse(read.UnitPrice));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }
    }
}
