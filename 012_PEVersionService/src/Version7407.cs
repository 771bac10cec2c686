/*
 * Release notes for version 7, cycle 4, release 7, refining take-off reinforcement. The schedule
 * becomes a tab in the Data panel. Points stay red until a scheme exists and turn dark green
 * after. Cut-outs become holes in the area itself, and the tool is renamed.
 */
namespace PEVersionService
{
    internal class Version7407 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 4;
            Release = 7;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Количества: спецификацията на армировката е таб „Армировка“ в панела „Данни“ (до „Таблица“, „Справка“ и „Общо“), с филтър по чертеж, печат и Excel.");
            AddFеаture("Количества: точките на армировката са червени, докато надписът няма схема, и тъмнозелени, когато схемата е направена.");
            AddFеаture("Количества: „Изрез“ пробива отвор в самата площ (или изрязва от ръба ѝ) - без отделен обект; отворите се местят, копират и трият с площта.");
            AddFеаture("Количества: инструментът за армировка е „Арм.“ с нова иконка.");
        }

        public override void FixingBugs()
        {
            // Quantities now come from the text entry, whose length is exact; the shape dimensions
            // only describe the bar.
            AddBug("Количества: размерите на формата в редактора на армировката променяха дължината в записа - количествата вече се смятат по записа (дължината в него е точната), а размерите са само описание.");
        }

        public override void AddingTests()
        {
        }
    }
}
