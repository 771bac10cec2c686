/*
 * Holds the release notes for 4.5.2, FullVersion 4502. It has two Feature entries, a database
 * update and an integration, and five Bug entries on database search, opening files and resource
 * prices. No tests are recorded.
 */
using System;

namespace PEVersionService
{
    internal class Version4502 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 4;
            Cycle = 5;
            Release = 2;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Актуализиране на базата данни BOX.");
            AddFеаture("Добавена е интеграция към Аула.");
        }

        public override void FixingBugs()
        {
            // Five Bug entries, kept in call order after the two features.
            AddBug("При търсене в базата данни вече се маркира първият ред от резултата.");
            AddBug("Отстранен е бъга с отваряне на xdb файлове от Project Estimator.");
            AddBug("Отстранен е бъга с неотваряне на efo файлове от PE Explorer.");
            AddBug("Премахнат е максимума за горна единична цена в справката за ресурси.");
            AddBug("Актуализацията на изчислителният модел след заместване на единична цена на ресурс вече е автоматична.");
        }

        public override void AddingTests()
        {
        }
    }
}
