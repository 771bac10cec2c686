/*
 * Holds the release notes for 5.1.2, FullVersion 5102, with no features, two Bug entries and six
 * Test entries. The base constructor runs AddingTests before FixingBugs. So the tests come before
 * the bugs in Features, even though they are written after them here.
 */
using System;
namespace PEVersionService
{
    internal class Version5102 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 5;
            Cycle = 1;
            Release = 2;
        }
        public override void AddingFeatures()
        {
        }

        public override void FixingBugs()
        {
            // Two Bug entries, on row highlighting when a resource is marked and on slow adding of
            // a flat row.
            AddBug("Изчистен е бъга с неоцветяването на редовете при маркирането на ресурс от списъка с ресурси.");
            AddBug("Изчистен е бъга, който води до забавяне добавянето на плосък ред поради липса на инициализация.");
        }

        public override void AddingTests()
        {
            // Six Test entries, one per call, each kept as its own item in this order.
            AddTest("Добавени са нови единични тестове за изчислителният модел на анализа.");
            AddTest("Рвезириани са единичните тестове за модел ресурси");
            AddTest("Рвезириани са единичните тестове за модел на анализа");
            AddTest("Рвезириани са единичните тестове за модел на начисленията");
            AddTest("Рвезириани са единичните тестове за модел на стандартен ред");
            AddTest("Рвезириани са единичните тестове за модел на цяла сметка");
        }
    }
}
