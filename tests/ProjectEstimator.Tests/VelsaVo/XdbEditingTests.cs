/*
 * Builds a small XDB database in the editor model and checks writing, validation, comparison and
 * publishing. CreateEdited starts from an empty document that XdbWriter writes and the editor
 * loads back. It adds a labour entry under a work branch and a material at the catalog root, then
 * one position under a row branch that uses both as resources, and hands out that position. Each
 * test writes through ToBytes and reads the result back with XdbReader or loads it again as an
 * editor document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PECore;
using VelsaVo;
using VelsaVo.Editing;
using Xunit;

namespace ProjectEstimator.Tests.VelsaVo
{
    public class XdbEditingTests
    {
        /// <summary>A new database with a labour and a material entry and one position under a branch that uses both.</summary>
        private static XdbEditorDocument CreateEdited(out XdbEditorRow position)
        {
            byte[] empty = XdbWriter.Write(XdbDocument.CreateEmpty("Тестова база", "ТБ", "Описание", "Автор", "1"));
            XdbEditorDocument document = XdbEditorDocument.Load(empty);

            XdbEditorCatalogEntry group = XdbCatalogCommands.Insert(document, null, XdbCatalogCommands.CreateBranch(XdbResourceKind.Work), XdbInsertPlace.Default);
            XdbEditorCatalogEntry worker = XdbCatalogCommands.CreateEntry(XdbResourceKind.Work);
            // The "- 4" suffix ends up as Степен "4" in the written work table.
            worker.SetFullName("Бетонджия - 4");
            worker.Price = 10;
            XdbCatalogCommands.Insert(document, group, worker, XdbInsertPlace.Default);
            XdbEditorCatalogEntry concrete = XdbCatalogCommands.CreateEntry(XdbResourceKind.Material);
            concrete.Name = "Бетон В20";
            concrete.Unit = "м3";
            concrete.Price = 20;
            XdbCatalogCommands.Insert(document, null, concrete, XdbInsertPlace.Default);

            XdbEditorRow branch = XdbRowCommands.Insert(document, null, XdbRowCommands.CreateBranch(), XdbInsertPlace.Default);
            position = XdbRowCommands.Insert(document, branch, XdbRowCommands.CreatePosition(), XdbInsertPlace.Default);
            position.Code = "01.01";
            position.Unit = "м3";
            // ToResource turns a catalog entry into a position resource that carries the entry's
            // price, while the norm is set on each resource.
            XdbEditorResource labour = XdbCatalogCommands.ToResource(worker);
            labour.Norm = 2;
            XdbEditorResource material = XdbCatalogCommands.ToResource(concrete);
            material.Norm = 1.5;
            position.Resources.Add(labour);
            position.Resources.Add(material);
            return document;
        }

        [Fact]
        public void EditedDatabaseWritesCanonicallyWithItsTotals()
        {
            XdbEditorRow position;
            byte[] content = CreateEdited(out position).ToBytes();

            // Cmp rows carry the path "0" for the branch and "0:0" for the position under it.
            Assert.True(XdbRoundTrip.IsCanonical(content));
            XdbDocument written = XdbReader.Read(content);
            Assert.Equal(new[] { "0", "0:0" }, written.Cmp.Rows.Select(x => x.Path));
            XdbRow row = written.Cmp.Rows[1];
            // труд 2 × 10 = 20, материали 1.5 × 20 = 30, допълнителни 80% и 10% = 19
            Assert.Equal("20.00", row.Get("Труд"));
            Assert.Equal("30.00", row.Get("Мат"));
            Assert.Equal("19.00", row.Get("Доп"));
            // Цена 69 is the sum 20 + 30 + 19, and Нвр is the labour norm to four decimals.
            Assert.Equal("69.00", row.Get("Цена"));
            Assert.Equal("2.0000", row.Get("Нвр"));
            Assert.Equal(2, row.GetResources().Count);
            Assert.Equal(new[] { "0", "0:0" }, written.Work.Rows.Select(x => x.Path));
            Assert.Equal("10.00", written.Work.Rows[1].Get("Ставка"));
            Assert.Equal("4", written.Work.Rows[1].Get("Степен"));
            // The material was inserted at the catalog root, so it is the first Materials row. The
            // work table starts with its branch at "0".
            Assert.Equal("20.00", written.Materials.Rows[0].Get("Цена"));

            // Loading the bytes again gives the same 69 with IsCacheStale false, so the stored
            // totals agree with the resources.
            XdbEditorRow loaded = XdbEditorDocument.Load(content).Rows[0].Children[0];
            Assert.Equal(69, loaded.Price);
            Assert.False(loaded.IsCacheStale);
        }

        [Fact]
        public void ValidationFlagsOnlyTheBadRow()
        {
            XdbEditorRow good;
            XdbEditorDocument document = CreateEdited(out good);
            // CloneAsNew duplicates the position with its resources, and inserting it After good
            // makes it a sibling with its own code. Resources[1] is the material, and its price of
            // 0 is the only fault.
            XdbEditorRow bad = XdbRowCommands.Insert(document, good, good.CloneAsNew(), XdbInsertPlace.After);
            bad.Code = "01.02";
            bad.Resources[1].Price = 0;

            // Validate returns the number of flagged rows. Only bad turns Red with a message
            // naming the zero price, and good stays None.
            Assert.Equal(1, new XdbValidationIterator().Validate(document, null));
            Assert.Equal(XdbRowFlag.None, good.Flag);
            Assert.Equal(XdbRowFlag.Red, bad.Flag);
            Assert.Contains("цена 0", bad.FlagMessage);
        }

        [Fact]
        public void CompareFindsAnAddedAndAChangedRow()
        {
            XdbEditorRow position;
            byte[] content = CreateEdited(out position).ToBytes();
            // Both documents load from the same bytes, so only the edits to current differ.
            XdbEditorDocument other = XdbEditorDocument.Load(content);
            XdbEditorDocument current = XdbEditorDocument.Load(content);
            XdbEditorRow changed = current.Rows[0].Children[0];
            // Raising the labour norm from 2 to 3 gives labour 3 × 10 = 30, materials 30 and
            // extras 0.8 × 30 + 0.1 × 30 = 27, so the price goes from 69 to 87.
            changed.Resources[0].Norm = 3;
            XdbEditorRow added = XdbRowCommands.Insert(current, changed, XdbRowCommands.CreatePosition(), XdbInsertPlace.After);
            added.Code = "01.02";

            // Compare reports one Changed difference with old and new prices and one Added
            // difference, each pointing at the row object in current.
            List<XdbDifference> differences = XdbCompareService.Compare(current, other);

            Assert.Equal(2, differences.Count);
            XdbDifference change = differences.Single(x => x.Kind == XdbDifferenceKind.Changed);
            Assert.Same(changed, change.Row);
            Assert.Equal(69, change.OldPrice);
            Assert.Equal(87, change.NewPrice);
            Assert.Same(added, differences.Single(x => x.Kind == XdbDifferenceKind.Added).Row);
        }

        [Fact]
        public void PublishWritesEncryptedDatabaseAndGroupInfo()
        {
            XdbEditorRow position;
            byte[] content = CreateEdited(out position).ToBytes();
            string root = Path.Combine(Path.GetTempPath(), "xdb-publish-" + Guid.NewGuid().ToString("N"));
            try
            {
                string source = Path.Combine(root, "source");
                string target = Path.Combine(root, "target");
                Directory.CreateDirectory(Path.Combine(source, "R1"));
                File.WriteAllBytes(Path.Combine(source, "R1", "test.xdb"), content);
                // An XDB element holding only a version attribute stands for a bad database: it
                // counts in Failed and gets no .cdb.
                File.WriteAllText(Path.Combine(source, "R1", "broken.xdb"), "<XDB версия=\"3\"/>");

                // Publish writes each database it can read as an encrypted .cdb under the same
                // group folder in target, using the given delegate, and writes one group info file
                // per group.
                XdbPublishResult result = XdbPublishService.Publish(source, target,
                    bytes => EncryptionHelper.Encrypt(Encoding.UTF8.GetString(bytes)));

                Assert.Equal(1, result.Published);
                Assert.Equal(1, result.Failed);
                Assert.Equal(1, result.Groups);
                string encrypted = File.ReadAllText(Path.Combine(target, "R1", "test.cdb"));
                // Decrypting the .cdb text gives back the UTF-8 text of the original bytes.
                Assert.Equal(Encoding.UTF8.GetString(content), EncryptionHelper.Decrypt(encrypted));
                Assert.False(File.Exists(Path.Combine(target, "R1", "broken.cdb")));
                string[] group = File.ReadAllText(Path.Combine(target, "R1", XdbPublishService.GroupInfoFileName))
                    .Split(new[] { XdbPublishService.GroupInfoLineSeparator }, StringSplitOptions.None);
                // The group info holds the database name, the group folder name twice, and today's
                // year and month as yy-MM.
                Assert.Equal(new[] { "Тестова база", "R1", "R1", DateTime.Today.ToString("yy-MM") }, group);
            }
            finally
            {
                // Deleting the whole temp root removes both source and target after each run.
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }
    }
}
