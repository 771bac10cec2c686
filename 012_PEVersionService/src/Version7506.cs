/*
 * Holds the release notes for 7.5.6, FullVersion 7506. The numbers come only from
 * SetVersionInformation, not from the file or class name. Four Feature entries cover steel
 * structures in quantity take-offs, and three Bug entries follow them in Features.
 */
using System;

namespace PEVersionService
{
    internal class Version7506 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 5;
            Release = 6;
        }

        public override void AddingFeatures()
        {
            // First of four steel entries, on profile, class and mark. The second covers the
            // profile catalogue, the third the steel specification and the fourth the new script
            // fields.
            AddFеаture("Количествени сметки на метални конструкции: материал „Стомана“ с профил, клас и марка на елемента; тегло и повърхност за боядисване се смятат автоматично. Линиите, полилиниите и „През стъпка“ са профили, площта е лист с дебелина (PL 10), а броят - болтове, гайки, шайби и анкери (M16x60).");
            AddFеаture("Количества: „Каталог на профилите“ (Изглед → Профили) - IPE, HE, IPN, UPN, UPE, ъгли, T, шини, тръби, C/Z/Σ, листове, старите I, U и ъгли по ГОСТ/БДС и крепежи, с начертано сечение и размери. Разпознават се и надписите от чертежите: НЕА 200, □100.100.5, Ø89x4, L50x5, С 200/2.");
            AddFеаture("Количества: спецификация „Стомана“ - по марка, профил, семейство и клас, листова стомана, болтове и анкери, общо по клас; и в Excel. Сборните марки (К1 × 6) се чертаят веднъж и се умножават по броя.");
            // This entry also records that the material formerly named "Metal" is now "Steel".
            AddFеаture("ПЕ Скрипт: нови полета за стоманата в МАРКИРОВКИ (ПРОФИЛ, СЕМЕЙСТВО, КЛАС, МАРКА, БРОЙ_МАРКИ, КГ_М, ПОВЪРХНОСТ, ДЕБЕЛИНА, ПЛЪТНОСТ); полето СТЪПКА вече работи в заявки. Материалът „Метал“ вече е „Стомана“.");
        }

        public override void FixingBugs()
        {
            // Three Bug entries, appended after all features because FixingBugs runs last in the
            // base constructor.
            AddBug("Щракване в колоната „Общо“ на анализа (и в прегледите на анализи) даваше „Неочаквана грешка“ - изчислените колони вече не се редактират.");
            AddBug("Добавянето на анализ с различна мерна единица се проваляше - коефициентът се приема и със запетая, и с точка, коефициентът по мерки не се закръглява до 0, а грешен коефициент се казва в прозореца.");
            AddBug("Прозорецът на начислението (бутонът „ДДС“ в „Начисления“) беше нисък и полето за процента не се виждаше - сега е по височината на съдържанието.");
        }

        public override void AddingTests()
        {
        }
    }
}
