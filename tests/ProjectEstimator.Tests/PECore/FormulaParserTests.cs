/*
 * Checks that FormulaParser turns formula text into a lambda over a model type. Parse builds an
 * expression that is compiled and invoked with a model instance, TryParse gives null on text it
 * can't parse, and GetFields lists the fields a formula may use. The tests cover arithmetic,
 * function calls, joining text, error positions and a member chain through a null object.
 */
using System;
using System.Linq;
using PECore;
using Xunit;

namespace ProjectEstimator.Tests.PECore
{
    public class FormulaParserTests
    {
        [Fact]
        public void FormulaOverModelFieldsEvaluates()
        {
            var row = new TestRow { Quantity = 2.5, UnitPrice = 3.333, Code = "1.2" };

            // Field names match regardless of case, and function arguments are separated by
            // semicolons. 2.5 × 3.333 = 8.3325, which rounds to 8.33 at 2 places.
            object total = FormulaParser.Parse("If(quantity > 0; Round(Quantity * UnitPrice; 2); 0)", typeof(TestRow)).Compile().DynamicInvoke(row);
            // A field may be written in brackets, and adding a number to text joins the number's
            // text form, 2.5 here.
            object label = FormulaParser.Parse("[Code] + \" / \" + Quantity", typeof(TestRow)).Compile().DynamicInvoke(row);

            Assert.Equal(8.33, (double)total, 10);
            Assert.Equal("1.2 / 2.5", label);
            Assert.Contains(FormulaParser.GetFields(typeof(TestRow)), f => f.Name == "Quantity" && f.Kind == "число");
        }

        [Fact]
        public void UnknownFieldReportsItsPosition()
        {
            var error = Assert.Throws<FormulaException>(() => FormulaParser.Parse("Quantity * Price", typeof(TestRow)));

            // Position is the zero-based offset of the unknown name: in "Quantity * Price" the P
            // of Price sits at 11.
            Assert.Equal(11, error.Position);
            // A call missing its closing parenthesis makes TryParse return null rather than throw.
            Assert.Null(FormulaParser.TryParse("Round(Quantity", typeof(TestRow)));
        }

        [Fact]
        public void NestedFieldOverMissingObjectReadsAsDefault()
        {
            // Item1 is the tuple's TestRow, so the formula reads a field one step down the member
            // chain.
            Delegate formula = FormulaParser.Parse("Item1.UnitPrice + 1", typeof(Tuple<TestRow>)).Compile();

            // A null Item1 makes UnitPrice read as 0, so the result is 0 + 1 = 1.
            Assert.Equal(1.0, formula.DynamicInvoke(Tuple.Create<TestRow>(null)));
            Assert.Equal(3.0, formula.DynamicInvoke(Tuple.Create(new TestRow { UnitPrice = 2 })));
        }
    }
}
