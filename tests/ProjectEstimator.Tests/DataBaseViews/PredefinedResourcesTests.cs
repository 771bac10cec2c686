/*
 * Writes small tab-separated lists, encrypted as the loader reads them, into a temporary folder
 * for each test. It then checks which lines PredefinedResources keeps, how their fields are
 * parsed, and what PredefinedResourcesHelper.ToResource makes of each kind of entry. The second
 * test checks that a load that fails on a missing file leaves the lists from the earlier load in
 * place.
 */
using System;
using System.IO;
using System.Linq;
using PECore;
using PEDataBaseModel;
using PEModel;
using PEResourceView;
using Xunit;

namespace ProjectEstimator.Tests.DataBaseViews
{
    /// <summary>
    /// The predefined-resources dialog: the three encrypted .pr lists are loaded into the shared
    /// PredefinedResources, and a chosen entry becomes a resource of the selected row's analysis.
    /// </summary>
    public class PredefinedResourcesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, which
        /// Dispose deletes together with its files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "pe-pr-" + Guid.NewGuid().ToString("N"));

        public PredefinedResourcesTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, EncryptionHelper.Encrypt(text));
            return path;
        }

        [Fact]
        public void EncryptedListsLoadAndEntriesBecomeRowResources()
        {
            // Each list carries a line that the assertions below expect to be dropped: the work
            // line without a tab and the material line without its fourth field. The extra
            // trailing field on T02 does not stop that line from loading.
            string work = Write("Work.pr", "T01\tБетонджия\r\nнепълен ред\r\nT02\tКофражист\textra\r\n");
            string materials = Write("Materials.pr", "M01\tБетон В25\tм3\t2\nM02\tкъс\tм3\n");
            string mechanization = Write("Mechanization.pr", "H01\tБагер\tмсм\t4\t5\t12%\t3%\n");
            var resources = new PredefinedResources();

            resources.LoadFromCryptFiles(work, materials, mechanization);
            // A second load replaces the lists instead of appending to them.
            resources.LoadFromCryptFiles(work, materials, mechanization);

            Assert.Equal(new[] { "T01", "T02" }, resources.WorkBase.Select(w => w.Code));
            PredefinedMaterial concrete = Assert.Single(resources.MaterialBase);
            Assert.Equal(("Бетон В25", "м3", 2d), (concrete.Name, concrete.Dimension, concrete.Dsr));
            PredefinedMechanization digger = Assert.Single(resources.MechanizationBase);
            // The percentages 12% and 3% are read as the plain numbers 12 and 3.
            Assert.Equal((4d, 5d, 12d, 3d), (digger.Asg, digger.Asm, digger.Apg, digger.Apor));

            EstimatingModel estimate = EstimatingFactory.CreateEstimatingModel();
            RowModel row = RowFactory.CreateRow();
            // The new row's default resources are removed first, so the three added ones sit at
            // indexes 0 to 2.
            row.RowAnalisys.Resources.Clear();
            estimate.EditCommands.AddRow(row);
            row.RowAnalisys.Resources.Add(PredefinedResourcesHelper.ToResource(resources.WorkBase[1], 12.5));
            row.RowAnalisys.Resources.Add(PredefinedResourcesHelper.ToResource(concrete));
            row.RowAnalisys.Resources.Add(PredefinedResourcesHelper.ToResource(digger));

            var added = row.RowAnalisys.Resources.Select(r => (r.ResourceType, r.Code, r.ResourceName, r.ResourceDimension, r.UnitPrice, r.K)).ToArray();
            // The work entry takes the price passed in, 12.5, and the dimension Ч.Ч., which its
            // list line does not carry. The material's 2 becomes K, with a unit price of 1.
            Assert.Equal((ResourceType.Work, "T02", "Кофражист", "Ч.Ч.", 12.5, 1d), added[0]);
            Assert.Equal((ResourceType.Material, "M01", "Бетон В25", "м3", 1d, 2d), added[1]);
            Assert.Equal((ResourceType.Mechanization, "H01", "Багер", "мсм", 1d, 1d), added[2]);
        }

        [Fact]
        public void MissingListThrowsBeforeTheLoadedListsAreCleared()
        {
            string work = Write("Work.pr", "T01\tБетонджия");
            string materials = Write("Materials.pr", "M01\tБетон\tм3\t1");
            var resources = new PredefinedResources();
            resources.LoadFromCryptFiles(work, materials, Write("Mechanization.pr", "H01\tБагер\tмсм\t1\t1\t1\t1"));

            // The missing third path throws before anything is cleared, so the one-entry lists
            // from the first load remain.
            var error = Assert.Throws<FileNotFoundException>(() =>
                resources.LoadFromCryptFiles(work, materials, Path.Combine(_folder, "none.pr")));

            Assert.Equal(Path.Combine(_folder, "none.pr"), error.Message);
            Assert.Single(resources.WorkBase);
            Assert.Single(resources.MechanizationBase);
            Assert.Throws<ArgumentNullException>(() => new PredefinedResources { MaterialBase = null }.LoadFromCryptFiles(work, materials, work));
        }
    }
}
