/*
 * Exercises ModelBase change tracking through small test models. SetProperty and SetPropertyIf
 * store a value and raise PropertyChanged only on a real change. Each such change moves the
 * process-wide ChangeVersion, unless the model returns false from InvalidatesCalculations.
 * DeferNotifications holds back the notifications raised inside its using scope and delivers them
 * when the scope ends. ChangeVersion is static, so these tests share a collection with parallel
 * runs turned off.
 */
using System.Collections.Generic;
using System.ComponentModel;
using PECore;
using Xunit;

namespace ProjectEstimator.Tests.PECore
{
    /// <summary>ChangeVersion and MathHelper's settings are process-wide, so these tests run alone.</summary>
    [CollectionDefinition("PECore statics", DisableParallelization = true)]
    public class PECoreStaticsCollection { }

    public class TestRow : ModelBase
    {
        private double? quantity;
        private double unitPrice;
        private string code;
        private int raised;

        /// <summary>
        /// The condition value &gt;= 0 is false for negatives and, by lifted comparison, for null,
        /// so those values are dropped. The callback runs only after an accepted change and is
        /// counted in Raised.
        /// </summary>
        public double? Quantity { get => quantity; set => SetPropertyIf(value >= 0, ref quantity, value, nameof(Quantity), () => raised++); }
        public double UnitPrice { get => unitPrice; set => SetProperty(ref unitPrice, value); }
        public string Code { get => code; set => SetProperty(ref code, value); }
        public int Raised => raised;
    }

    public class TestNote : ModelBase
    {
        private string text;
        /// <summary>
        /// Edits to this model notify listeners but leave ChangeVersion where it is.
        /// </summary>
        protected override bool InvalidatesCalculations => false;
        public string Text { get => text; set => SetProperty(ref text, value); }
    }

    public class EstimateModelStub : ModelBase
    {
        public void Update(IEnumerable<TestRow> rows)
        {
            // Inside the scope each row's Quantity goes 1 → 2 → 3. The held notifications go out
            // once the using block disposes the scope.
            using (DeferNotifications())
                foreach (TestRow row in rows) { row.Quantity = row.Quantity + 1; row.Quantity = row.Quantity + 1; }
        }
    }

    [Collection("PECore statics")]
    public class ModelBaseTests
    {
        [Fact]
        public void RealChangeNotifiesAndMovesChangeVersion()
        {
            var row = new TestRow();
            var names = new List<string>();
            row.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            // Only the growth of ChangeVersion is checked, because its starting value depends on
            // changes made earlier in the process.
            int version = ModelBase.ChangeVersion;
            row.Quantity = 2;
            Assert.True(ModelBase.ChangeVersion > version);
            Assert.Equal(new[] { "Quantity" }, names);
            Assert.Equal(1, row.Raised);

            // Same value, or a value the condition rejects: nothing happens.
            version = ModelBase.ChangeVersion;
            row.Quantity = 2;
            row.Quantity = -1;
            Assert.Equal(2, row.Quantity);
            Assert.Equal(version, ModelBase.ChangeVersion);
            Assert.Single(names);

            // A model whose edits change no totals notifies but keeps the cached sums valid.
            var note = new TestNote();
            note.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            note.Text = "бележка";
            Assert.Equal(version, ModelBase.ChangeVersion);
            // The names list is shared with the row, so the note's notification lands at index 1,
            // after the row's single entry.
            Assert.Equal("Text", names[1]);
        }

        [Fact]
        public void DeferredNotificationsArriveOnceAfterTheScope()
        {
            var rows = new[] { new TestRow { Quantity = 1 }, new TestRow { Quantity = 1 } };
            var names = new List<string>();
            foreach (TestRow row in rows)
                row.PropertyChanged += (s, e) => names.Add(((TestRow)s).Quantity + e.PropertyName);

            new EstimateModelStub().Update(rows);

            // Each row gives one notification, and its handler already sees the final value 3, not
            // the intermediate 2.
            Assert.Equal(new[] { "3Quantity", "3Quantity" }, names);
        }
    }
}
