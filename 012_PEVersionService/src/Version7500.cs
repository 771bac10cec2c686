/*
 * Holds the release notes for version 7.5.0. The base constructor calls the four overrides in a
 * fixed order. SetVersionInformation fills the numbers first, so FullVersion is 7000 + 500 + 0 =
 * 7500. AddingFeatures, AddingTests and FixingBugs then append entries to the shared Features
 * list, in that order. Every feature therefore lands before any bug, whatever order the methods
 * are written in here.
 */
using System;

namespace PEVersionService
{
    /// <summary>
    /// Internal, so only code in the same assembly can create it. Constructing an instance is all
    /// it takes to fill its Features list.
    /// </summary>
    internal class Version7500 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 5;
            Release = 0;
        }

        /// <summary>
        /// Ten Feature entries, kept in call order. The first four describe the script language,
        /// its editor, its permissions and the two bundled scripts. The rest cover quantities, undo
        /// keys, the New page and the Excel writer.
        /// </summary>
        public override void AddingFeatures()
        {
            AddFеаture("ПЕ Скрипт: скриптов език на български за справки, проверки и малки инструменти. Скриптовете (.pex) излизат като бутони в табовете „Скриптове“ на сметката, графика, количествата и базата - с полета, бутони, показатели, таблици и графики върху данните.");
            AddFеаture("ПЕ Скрипт: модулът „Скриптове“ (Файл → Нов → Скрипт) е редакторът им - оцветяване, грешки на живо с „Поправи“, подсказки (Ctrl+Space), справочник (F1), преглед върху избран файл и „Инсталирай“. Мениджърът включва и изключва скриптовете и показва правата и грешките; скриптовете са в лична и във фирмена папка.");
            AddFеаture("ПЕ Скрипт: с разрешение скриптът добавя редове в сметката, сменя цени, норми и количества, мести задачи в графика, чете и преобразува файлове и прави книги в Excel с формули - винаги след бутон, с преглед и потвърждение, а записът е една стъпка в „Назад“.");
            AddFеаture("С програмата идват два скрипта: „Цени по коефициент“ в таба „Скриптове“ на сметката (замества бутона „Цени × К“) и „Пълен износ на база в Excel“ в таба „Скриптове“ на отворената база - описът на СМР, анализите и ресурсите на отделни листове, свързани с формули.");
            AddFеаture("Количества: таб „Сметка“ в „Данни“ - количествена сметка, която смята количествата със заявки върху маркировките и армировката; износ в Excel по образеца на КС и „Към сметката“ - редовете стават позиции в сметката.");
            AddFеаture("Количества: долните панели показват маркировките на показания чертеж, а с „Всички чертежи“ - на всички; „Групирай“ групира таблицата по чертеж, предмет, вид или мярка с междинни суми.");
            AddFеаture("Количества: наклонът се пише направо в таблицата („5:100“, „5%“, „30°“).");
            AddFеаture("Сметка: Ctrl+Z и Ctrl+Y - като стрелките „Назад“ и „Напред“ в заглавната лента.");
            AddFеаture("„Файл“ → „Нов“: една страница за всички нови документи - сметка, база данни, количества, график и скрипт; с лиценз се показва при пускане и при всяко отваряне на „Файл“. Версията е долу вляво.");
            AddFеаture("Excel износите се пишат със собствена библиотека на програмата; актовете, справките по ресурси и обобщението по актове вече са изцяло с шрифта и формата на листа.");
        }

        public override void FixingBugs()
        {
            // The only Bug entry here. It comes after the ten features because the base
            // constructor runs FixingBugs last.
            AddBug("Количества: височината в таблицата не приемаше десетична запетая („2,5“).");
        }

        /// <summary>
        /// Left empty, so this release adds no Test entries to Features.
        /// </summary>
        public override void AddingTests()
        {
        }
    }
}
