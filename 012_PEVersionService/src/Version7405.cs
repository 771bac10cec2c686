/*
 * Release notes for version 7, cycle 4, release 5, adding two take-off features. Framing equals
 * perimeter × height, so a 20 m perimeter at 3 m gives 60 m². Slope, given as a ratio or an angle,
 * gives a factor that scales lengths, areas, volumes and framing.
 */
namespace PEVersionService
{
    internal class Version7405 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 4;
            Release = 5;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Количества: при площ с височина освен обема се дава и Обрамчване - страничната повърхнина на тялото (периметър × височина) без долната и горната; в таблицата, справките, експорта в Excel/CSV и във формулите (FRAME).");
            AddFеаture("Количества: наклон на линиите и площите (за тръби и наклонени плочи) като отношение (напр. 5:100) или ъгъл - задава се с десен бутон над клетка „Наклон“; коефициентът умножава дължината на линиите и площта, обема и обрамчването на площите.");
        }

        public override void FixingBugs()
        {
        }

        public override void AddingTests()
        {
        }
    }
}
