/*
 * Holds the release notes for 7.5.7 (FullVersion 7507). It has two Feature entries on the
 * technology-card catalogue and its search, and three Bug entries. All are appended to Features
 * during construction.
 */
using System;

namespace PEVersionService
{
    internal class Version7507 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 5;
            Release = 7;
        }

        public override void AddingFeatures()
        {
            // Figures inside the text, such as the counts of analyses and collections, are part of
            // the display string only. No code here reads them.
            AddFеаture("Технологии: изгледът е като сайта TechCard - каталогът се отваря направо, а картата има таб „Анализи“ (6 725 анализа в 332 сборника) с ресурсите и сумите. Бутонът „Копирай анализ“ копира анализа - поставя се в ред от сметката с „Вмъкни“.");
            AddFеаture("Технологии: търсене от полето горе - подсказки докато пишете (раздели, технологии, анализи), а с Enter - резултатите в две колони с откъси от текста. Търси се и по шифър на анализ (например 03 11 01).");
        }

        public override void FixingBugs()
        {
            AddBug("Дългите имена на ресурсите се пренасят на нов ред - в панела „Анализ“, в прегледите на анализи в сметката и в базата данни, в справката за ресурсите, в редактора на бази и в предварително зададените ресурси.");
            AddBug("Правописни грешки и неточни надписи в менютата, подсказките и диалозите (около 30 места), включително имената на две команди, които не отговаряха на действието си.");
            // The last item in Features, because the base constructor calls FixingBugs after
            // AddingTests.
            AddBug("В лентата „Скриптове“ при много скриптове част от бутоните изчезваха.");
        }

        public override void AddingTests()
        {
        }
    }
}
