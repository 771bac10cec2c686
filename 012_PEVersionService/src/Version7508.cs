/*
 * Holds the release notes for 7.5.8, FullVersion 7508. They describe two new document types, acts
 * (.act) and details (.detail), plus one entry on the Open dialog. No Bug or Test entries are
 * added, so Features holds only the seven Feature items.
 */
using System;

namespace PEVersionService
{
	internal class Version7508 : VersionBase
	{
		public override void SetVersionInformation()
		{
			Version = 7;
			Cycle = 5;
			Release = 8;
		}

		public override void AddingFeatures()
		{
			// The two act entries come first, then four detail entries, then the Open dialog
			// entry. Their order here is their order in Features.
			AddFеаture("Актове: нов вид документ (.act) - актове и протоколи по Наредба № 3 по образците (приложения 1-17 и 2а). Данните на строежа и участниците се въвеждат веднъж, има проверка на датите и на задължителните образци и експорт в PDF. Създава се от „Файл“ → „Нов“ → „Актове“.");
			AddFеаture("Актове: табличен изглед - общата информация е на едно място, а всеки ред е акт; актовете по образци 7, 8, 12 и 14 могат да са на няколко реда. Към актовете се чертаят векторни скици.");
			AddFеаture("Детайли: нов вид документ (.detail) - строителни детайли на лист А4-А1 с изгледи в различен мащаб. Чертае се в истински милиметри: слоеве с дебелина и материал, слой върху слой, фрагменти, блокове, размери и размерни вериги, позиции с автоматична легенда, антетка и векторен PDF. Създава се от „Файл“ → „Нов“ → „Детайл“.");
			AddFеаture("Детайли: обща база с около 200 строителни материала в 17 категории и собствени материали; каталогът се печата в PDF.");
			AddFеаture("Детайли: точни размери в милиметри - от клавиатурата при чертане („600x160“), от панела и с щракване върху числата до избрания елемент; прилепване, водещи линии, отместване, отрязване, удължаване, закръгляне, скосяване и огледало.");
			AddFеаture("Детайли: чертожните площи се избират, местят, преоразмеряват, дублират и изтриват; слоевете на чертежа се показват, заключват, преименуват, подреждат и изтриват, а слой може да е само за екрана.");
			AddFеаture("Отваряне: диалогът „Отвори“ показва наведнъж всички видове документи на програмата.");
		}

		/// <summary>
		/// Empty, so no Bug entries exist for this release.
		/// </summary>
		public override void FixingBugs()
		{
		}

		public override void AddingTests()
		{
		}
	}
}
