/*
 * Defines the named choices shared across the takeoff program. They cover measured quantity kinds,
 * markup and tool kinds, rebar shapes, arrangement and area operations, custom column kinds,
 * estimate rows and checks, and timber and steel schedule categories. Description attributes give
 * the display text for the members that carry one.
 */
using System.ComponentModel;

namespace EldaDor;

/// <summary>Вид измерена величина — единицата е задължителна част от нея.</summary>
public enum QuantityDimension
{
	/// <summary>
	/// Members take implicit values from 0 in declaration order. Inserting or reordering one
	/// changes the number of every member after it, and the same holds for each enum here.
	/// </summary>
	Unknown,
	Scalar,
	Length,
	Area,
	Volume,
	Count,
	Mass,
}

/// <summary>Инструментът, с който е нанесена бележката.</summary>
public enum MarkupType
{
	/// <summary>
	/// MarkupType and TakeoffToolType share names but not values. Length is 1 here and 3 in
	/// TakeoffToolType, and calibration is Calibration here but CalibrateScale there.
	/// </summary>
	[Description("Калибрация")] Calibration,
	[Description("Дължина")] Length,
	[Description("Полилиния")] Polyline,
	[Description("Площ")] PolygonArea,
	[Description("Брой")] Count,
	[Description("Изрез")] Space,
	[Description("Армировка")] Text,
	[Description("През стъпка")] Series,
}

	/// <summary>
	/// Written with extra indentation but still declared directly in the namespace, like the enums
	/// around it.
	/// </summary>
	public enum SeriesDirection
	{
		[Description("Перпендикулярно")] Across,
		[Description("Успоредно")] Along,
	}

	/// <summary>Форма на армировъчна пръчка.</summary>
	public enum RebarShapeKind
	{
		[Description("Прав")] Straight,
		[Description("Г-образен")] Hook,
		[Description("Скоба (П)")] Bracket,
		[Description("Z-образен")] Step,
		[Description("Стреме")] Stirrup,
		[Description("Отклонен (_/‾\\_)")] BentUp,
		[Description("Кобилица (‾\\_/‾)")] Cranked,
		[Description("Столче")] Chair,
		[Description("Фиба")] Link,
		[Description("Корито")] Trough,
		[Description("Лежащо П (⊐)")] LyingU,
		[Description("Стълбищен (_/)")] Stair,
		[Description("Стълбищен с кука")] StairHook,
		[Description("S-дистанционер")] SSpacer,
	}

public enum MarkupArrangeAction
{
	[Description("Изведи най-отпред")] BringToFront,
	[Description("Премести напред")] BringForward,
	[Description("Премести назад")] SendBackward,
	[Description("Изпрати най-отзад")] SendToBack,
}

/// <summary>Материал на маркировка.</summary>
public enum MarkupMaterial
{
	/// <summary>
	/// None is 0, so it is the value of any MarkupMaterial field left unset.
	/// </summary>
	[Description("")] None,
	[Description("Дърво")] Timber,
	[Description("Стомана")] Steel,
	[Description("Друг")] Other,
}

/// <summary>Инструментът, активен върху рисунката.</summary>
public enum TakeoffToolType
{
	/// <summary>
	/// Select, Pan and TrimPage have no counterpart in MarkupType.
	/// </summary>
	[Description("Избор")] Select,
	[Description("Панорама")] Pan,
	[Description("Калибрация")] CalibrateScale,
	[Description("Дължина")] Length,
	[Description("Полилиния")] Polyline,
	[Description("Площ")] PolygonArea,
	[Description("Брой")] Count,
	[Description("Изрез")] Space,
	[Description("Трим на страница")] TrimPage,
	[Description("Арм.")] Text,
	[Description("През стъпка")] Series,
}

/// <summary>Логическа операция между площи.</summary>
public enum AreaBooleanOperation
{
	[Description("Обединение")] Union,
	[Description("Сечение")] Intersect,
	[Description("Извади горната от долната")] ExcludeUpperFromLower,
	[Description("Извади долната от горната")] ExcludeLowerFromUpper,
	[Description("Симетрична разлика")] Xor,
}

/// <summary>Вид на дефинираната колона на маркировка.</summary>
public enum CustomColumnKind
{
	[Description("Текст")] Text,
	[Description("Число")] Number,
	[Description("Формула")] Formula,
}

/// <summary>Видимост на спецификацията.</summary>
public enum SpecificationVisibility
{
	[Description("Автоматично")] Auto,
	[Description("Винаги")] Always,
	[Description("Никога")] Never,
}

public enum EstimateRowKind
{
	/// <summary>
	/// No member here has a Description, so reading one for display yields nothing from this
	/// declaration.
	/// </summary>
	Query,
	Manual,
	ByExecution,
}

public enum EstimateCheckSeverity
{
	Error,
	Warning,
}

/// <summary>Вид ред за дървен елемент.</summary>
public enum TimberRowKind
{
	Member,
	Board,
}

/// <summary>Вид стоманена позиция.</summary>
public enum SteelItemKind
{
	/// <summary>
	/// Unknown is 0, so an unset SteelItemKind reads as Unknown, as QuantityDimension does.
	/// </summary>
	Unknown,
	Section,
	Plate,
	Piece,
	Rod,
}

/// <summary>Раздел от спецификацията на стоманата.</summary>
public enum SteelScheduleSection
{
	/// <summary>
	/// Only the order of these sections is fixed here; any labels for them come from elsewhere.
	/// </summary>
	ByMark,
	ByProfile,
	ByFamily,
	ByGrade,
	Plates,
	Fasteners,
	Totals,
	Problems,
}

/// <summary>Начин на задаване на наклон.</summary>
public enum SlopeKind
{
	/// <summary>
	/// Ratio is 0, so it is the default slope kind.
	/// </summary>
	[Description("Отношение")] Ratio,
	[Description("Ъгъл")] Angle,
}
