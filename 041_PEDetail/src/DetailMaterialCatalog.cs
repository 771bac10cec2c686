/*
 * Turns a fixed table of pipe-separated text rows into the built-in material list and its category
 * list, and keeps both in two static fields. The table is parsed once, on first use. Header rows
 * that start with "#" set the category for the rows below them and are collected in table order;
 * every other row becomes one DetailMaterial. Every public entry point calls EnsureParsed first.
 * All, Find and Starter hand out clones, so callers may edit what they get without touching the
 * cached table. Starter builds a short default set by looking up the ids in StarterIds, in that
 * array's order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PEDetail
{
    // Вграденият каталог на материалите за детайли.
    public static class DetailMaterialCatalog
    {
        // Един ред = един материал: id|име|fill|pattern|цвят|тежест|дебелина|scale. Редът "# Категория"
        // задава категорията на следващите редове и се появява в списъка с категории. scale е
        // незадължителен (подразбира се 1) и мащабира шаблона.
        private static readonly string[] Lines = {
@"# Бетон и стоманобетон",
@"concrete|Стоманобетон|#E2E2E2|Concrete|#6B6B6B|0.35|160",
@"plain-concrete|Бетон (неармиран)|#EAEAEA|Dots|#7A7A7A|0.35|100",
@"lean-concrete|Подложен бетон|#EEEEEE|Dots|#9A9A9A|0.25|100|1.4",
@"precast-concrete|Сглобяем стоманобетон|#D9DDE2|Concrete|#5C6670|0.35|200",
@"waterproof-concrete|Водоплътен бетон|#D5DEE6|Concrete|#4F6A80|0.35|250",
@"architectural-concrete|Видим (архитектурен) бетон|#D8D8D8|Concrete|#808080|0.35|200|1.5",
@"fiber-concrete|Фибробетон|#E4E4E0|Concrete|#7B7B6B|0.35|120|1.3",
@"light-concrete|Лек бетон (керамзитобетон)|#ECE7DD|Aerated|#8C7F68|0.25|100",
@"foam-concrete|Пенобетон|#F0EEE8|Foam|#A7A294|0.25|80",
@"slope-concrete|Бетон за наклон|#EBEBE6|Dots|#8A8A80|0.25|60",
@"shotcrete|Торкрет бетон|#DEDEDE|Screed|#6B6B6B|0.25|50",

@"# Зидарии",
@"masonry|Тухлена зидария (плътни тухли)|#F3D9CC|Brick|#A0523A|0.35|250",
@"ceramic-block|Зидария от керамични блокове|#F6DFD0|Hollow|#B0664A|0.35|250",
@"aac|Зидария от газобетон|#F2F2EC|Aerated|#8F8F86|0.35|250",
@"concrete-block|Зидария от бетонни блокове|#E6E6E6|Hollow|#777777|0.35|200",
@"silicate|Зидария от силикатни тухли|#F4F4F0|Brick|#9A9A92|0.35|250",
@"clinker|Клинкерна (лицева) зидария|#E7B9A3|Brick|#7E3A26|0.35|120",
@"stone-masonry|Каменна зидария|#E3DED3|Stone|#6E675A|0.35|400",
@"gypsum-block|Гипсови блокове|#F7F5EE|Horizontal|#B9B4A6|0.25|100",
@"glass-block|Стъклени блокове|#DDEFF5|Tile|#6FA5B8|0.25|80",
@"adobe|Кирпич|#E6D3B5|Clay|#8B6B3F|0.35|400",
@"mortar|Зидарски разтвор|#EDEAE2|Sand|#8A8478|0.18|12",

@"# Мазилки, шпакловки и бои",
@"plaster|Вароциментова мазилка|#F4F2EC|Screed|#9A9A9A|0.18|20",
@"gypsum-plaster|Гипсова мазилка|#FAF8F2|Sand|#B5AFA2|0.18|15",
@"render|Фасадна тънкослойна мазилка|#DADFE5|None||0.15|3",
@"base-coat|Армирана шпакловка със стъклофибърна мрежа|#C9D0D8|None||0.12|5",
@"plinth-render|Цокълна (мозаечна) мазилка|#8E9AA6|None||0.15|3",
@"thermal-plaster|Топлоизолационна мазилка|#F5EFD6|Foam|#B5A560|0.18|40",
@"renovation-plaster|Санираща мазилка|#EDE8DC|Screed|#8C8371|0.18|25",
@"acoustic-plaster|Акустична мазилка|#F1EEE6|Dots|#A8A294|0.18|20",
@"putty|Шпакловка|#FBFBF8|None||0.1|2",
@"paint|Боя, грунд|#F0C36A|None||0.1|1",

@"# Замазки и подови основи",
@"screed|Циментова замазка|#F1EFE8|Screed|#777777|0.25|50",
@"reinforced-screed|Армирана циментова замазка|#EEEBE2|Screed|#666666|0.25|60",
@"heating-screed|Замазка с подово отопление|#F4EDE2|Screed|#9A7B5A|0.25|65",
@"anhydrite|Анхидритна замазка|#F6F3EA|Sand|#A39B88|0.25|45",
@"self-leveling|Саморазливна замазка|#E9ECEF|None||0.15|5",
@"dry-screed|Суха замазка (гипсфазерни плочи)|#F3F1EA|Horizontal|#ADA89B|0.18|25",
@"leveling-fill|Изравнителна насипка (перлит, керамзит)|#EFE7D6|Gravel|#9C8B66|0.18|40|0.6",
@"industrial-floor|Шлайфан бетон (индустриален под)|#DADADA|Concrete|#707070|0.35|180",
@"epoxy|Епоксидно покритие|#7FB3A6|None||0.12|3",

@"# Топлоизолации",
@"xps|XPS (екструдиран полистирен)|#FFF1BF|Insulation|#C9A227|0.25|100",
@"eps|EPS (експандиран полистирен)|#FFF7D6|Insulation|#D8B94A|0.25|100",
@"eps-graphite|Графитен EPS|#D9D9D9|Insulation|#7A7A7A|0.25|100",
@"pir|PIR / PUR плочи|#FBE9B0|Insulation|#B98A1E|0.25|100|0.8",
@"wool|Минерална (каменна) вата|#FBF3C4|Wool|#B8982A|0.25|100",
@"glass-wool|Стъклена вата|#FFF6B8|Wool|#C9B02A|0.25|100",
@"wool-board|Твърди плочи каменна вата|#F3E7A8|Wool|#A8891F|0.25|100|0.7",
@"wood-fiber|Дървесновлакнести плочи|#E9D2A6|Wool|#96692A|0.25|80|0.8",
@"cellulose|Целулозна изолация|#E6E1D3|Wool|#8E8672|0.18|150|1.2",
@"foam|PU пяна (монтажна)|#FBF7D0|Foam|#B8A63A|0.18|20",
@"spray-foam|Напръскана PU пяна|#F7EFB5|Foam|#A8962A|0.18|60|1.3",
@"foam-glass|Пеностъкло|#5A5F66|Foam|#C9CED4|0.25|100",
@"perlite|Перлит, керамзит (насипна изолация)|#EFE7D6|Gravel|#9C8B66|0.18|100|0.6",
@"cork|Корк|#D8B98A|Dots|#7B5A2E|0.2|20",
@"vip|Вакуумни изолационни панели|#BFC9D2|Tile|#6B7A88|0.25|20",
@"reflective|Отразяваща изолация (фолио)|#D6DCE2|Membrane|#8793A0|0.12|5",
@"pe-foam|PE пяна (подложка)|#E3F0F7|Foam|#7FA8BE|0.12|5|0.6",
@"edge-strip|Кантова дилатационна лента|#CDE4F0|None||0.1|8",

@"# Хидроизолации",
@"bitumen|Битумна мембрана (СБС)|#34495E|None||0.12|4",
@"bitumen-top|Битумна мембрана с минерална посипка|#1E8449|None||0.12|4",
@"primer|Битумен грунд|#555555|None||0.1|1",
@"bitumen-coat|Битумна мазана хидроизолация|#2C3E50|None||0.12|3",
@"pvc|PVC мембрана|#BFC9D2|None||0.12|2",
@"tpo|TPO / FPO мембрана|#DDE3E8|None||0.12|2",
@"epdm|EPDM мембрана|#2B2B2B|None||0.12|1.5",
@"liquid-membrane|Течна (полиуретанова) хидроизолация|#5D8AA8|None||0.12|2",
@"cement-waterproofing|Циментова обмазна хидроизолация|#8FA3AD|None||0.12|3",
@"crystalline|Кристализираща хидроизолация|#A7B8C2|None||0.1|2",
@"bentonite|Бентонитова мембрана|#8B7D6B|Membrane|#D9D0C0|0.15|6",
@"hdpe|HDPE геомембрана|#1C1C1C|None||0.12|2",
@"dimpled|Дренажна (релефна) мембрана|#5D6D7E|Vertical|#D5DBE1|0.15|8",
@"protection-board|Защитна плоча на хидроизолацията|#9AA5B1|Dots|#5C6670|0.15|10",
@"waterstop|Фугова лента (waterstop)|#C0392B|None||0.15|10",
@"swelling-tape|Набъбваща лента|#B03A2E|None||0.1|20",
@"sealing-tape|Хидроизолационна лента за ъгли|#7F8C8D|None||0.1|2",

@"# Фолиа и разделителни слоеве",
@"vapour|Пароизолация (битумна с Al фолио)|#8E44AD|None||0.1|3",
@"vapour-foil|Пароизолационно фолио (PE)|#9B59B6|None||0.1|0.5",
@"foil|PE фолио (разделителен слой)|#1F6FB5|None||0.1|1",
@"breather|Паропропусклива подпокривна мембрана|#27AE60|None||0.1|1",
@"wind-barrier|Ветрозащитна мембрана|#16A085|None||0.1|1",
@"geotextile|Геотекстил|#B7B7A4|Membrane|#6B6B5A|0.12|2",
@"fleece|Разделителен филц|#C8C8BC|Membrane|#8A8A7A|0.1|2",
@"root-barrier|Противокоренова мембрана|#6E8B3D|None||0.12|1.5",
@"drainage-mat|Дренажна рогозка|#7D8A97|Membrane|#E0E5EA|0.15|10",
@"radon-barrier|Радонова бариера|#D35400|None||0.1|1",
@"acoustic-mat|Шумоизолационна подложка|#6C7A89|Rubber|#BFC7CF|0.12|5",

@"# Покривни покрития",
@"roof-tile|Керамични керемиди|#C8553D|Tile|#7A2E1E|0.25|40",
@"concrete-tile|Бетонови керемиди|#8A8F96|Tile|#4F545A|0.25|40",
@"shingles|Битумни керемиди|#4A4A4A|Tile|#8A8A8A|0.15|6",
@"slate|Шисти, каменни плочи|#5B6770|Tile|#2E3840|0.2|10",
@"metal-tile|Метални керемиди|#7F8C8D|Vertical|#4B5556|0.18|30",
@"standing-seam|Фалцова ламарина|#9FB0C0|Vertical|#5E6E7E|0.18|1|2",
@"trapezoidal|Трапецовидна (LT) ламарина|#A9B4BF|Vertical|#5E6E7E|0.2|40",
@"sandwich-panel|Сандвич панел (сърцевина)|#FBE9B0|Insulation|#B98A1E|0.25|100",
@"ballast|Баластен чакъл на покрив|#EEEEE8|Gravel|#777777|0.25|50",
@"roof-pavers|Плочи върху дистанционери|#D9D9D9|Tile|#7A7A7A|0.25|40",
@"green-substrate|Субстрат за зелен покрив|#C9B79C|Earth|#6B5A3E|0.25|100",
@"vegetation|Растителен слой|#A9D18E|Earth|#4E7A2E|0.25|50",

@"# Дърво и плочи на дървесна основа",
@"wood|Дърво (надлъжен разрез)|#EBD3A8|Wood|#9A6B2F|0.25|50",
@"wood-section|Дървен елемент (напречен разрез)|#EBD3A8|WoodEnd|#9A6B2F|0.35|100",
@"batten|Летва, скара|#EBD3A8|WoodEnd|#9A6B2F|0.25|40|0.5",
@"glulam|Слепено дърво (GLT)|#EFD9B0|Plywood|#A77A3A|0.35|160|1.6",
@"clt|CLT панел|#F0DDB8|Plywood|#A77A3A|0.35|120|2.2",
@"plywood|Шперплат|#E6C89A|Plywood|#8F6A34|0.2|18",
@"osb|OSB плоча|#DDBB7E|Osb|#8A6226|0.2|18",
@"chipboard|ПДЧ|#E3CFA6|Sand|#8E743F|0.2|18",
@"mdf|МДФ|#D9C29A|None||0.2|18",
@"hdf|Фазер (HDF)|#B58E5A|None||0.15|4",
@"decking|Дървена настилка (декинг)|#D2A56D|Wood|#7A5220|0.25|28",
@"parquet|Паркет|#D9B07A|Wood|#8A5E28|0.2|15|0.7",
@"laminate|Ламиниран паркет|#D8BE94|Horizontal|#9A7A44|0.15|8",
@"wood-cladding|Дървена обшивка|#D8B07A|Wood|#8A5E28|0.2|20|0.7",

@"# Метали",
@"steel|Стомана (разрез)|#9FB0C0|Metal|#4E5E6E|0.35|10",
@"steel-solid|Стомана (плътно запълване)|#5E6E7E|None||0.25|5",
@"sheet-metal|Поцинкована ламарина|#C6D0DA|None||0.18|1",
@"stainless|Неръждаема стомана|#E1E6EA|Metal|#8D99A5|0.25|2|1.3",
@"aluminium|Алуминий (разрез)|#D5DBE1|Metal|#7B8794|0.25|3|1.6",
@"aluminium-profile|Алуминиев профил|#BFC7CF|None||0.25|2",
@"copper|Мед|#C87533|None||0.18|1",
@"zinc|Титан-цинк|#8E9AA6|None||0.18|1",
@"lead|Оловен лист|#6B7078|None||0.15|2",
@"cast-iron|Чугун|#4A4F55|None||0.25|10",
@"rebar|Армировка|#1F3A5F|None||0.35|12",
@"mesh|Заварена мрежа|#34495E|None||0.18|6",
@"metal-stud|Тънкостенен метален профил (CD, UD, CW, UW)|#B4BEC8|None||0.18|0.6",

@"# Сухо строителство",
@"gypsum|Гипсокартон|#F7F7F2|Horizontal|#B5B5B5|0.18|12.5",
@"gypsum-moisture|Гипсокартон влагоустойчив|#DCEBDD|Horizontal|#7BA37E|0.18|12.5",
@"gypsum-fire|Гипсокартон огнезащитен|#F5DCDC|Horizontal|#BB7777|0.18|12.5",
@"gypsum-fiber|Гипсфазерна плоча|#EEECE4|Sand|#A39F92|0.18|12.5",
@"cement-board|Циментова плоча|#D9D9D4|Dots|#7A7A72|0.18|12.5",
@"fiber-cement|Фиброциментова плоча|#C9CCCF|Dots|#7B7F84|0.2|8",
@"magnesium-board|Магнезитова плоча|#EEF0EA|Dots|#9AA08F|0.18|12",
@"hpl|HPL плоча|#6B7A88|None||0.2|8",
@"ceiling-tile|Пана за растерен окачен таван|#F2F2F2|Tile|#B0B0B0|0.15|15",

@"# Облицовки и настилки",
@"ceramic-tiles|Керамични плочки|#EDE6DA|Tile|#9A8F7C|0.2|10",
@"porcelain|Гранитогрес|#D9D5CE|Tile|#7E786C|0.2|10",
@"tile-adhesive|Лепило за плочки|#BDB7AB|None||0.1|5",
@"natural-stone|Естествен камък (плочи)|#D6D0C4|Rock|#7F776A|0.25|30",
@"marble|Мрамор|#EEF0F2|Rock|#A7AEB5|0.2|20|1.5",
@"granite|Гранит|#A9A9A9|Sand|#4F4F4F|0.25|30",
@"terrazzo|Мозайка (терацо)|#E4E0D8|Gravel|#8C8474|0.2|30|0.4",
@"linoleum|Линолеум, PVC настилка|#7FA8BE|None||0.12|3",
@"carpet|Мокет|#9B8FB0|Membrane|#5E5275|0.12|8",
@"rubber-floor|Каучукова настилка|#4F5B66|Rubber|#AEB6BE|0.12|4",
@"facade-panel|Фасаден панел (вентилируема фасада)|#B9C2CB|None||0.2|8",
@"composite-panel|Алуминиев композитен панел|#C8D0D8|None||0.18|4",
@"skirting|Перваз|#A77A3A|None||0.15|15",

@"# Стъкло и дограма",
@"glass|Стъкло|#CDE8F2|Glass|#5B9BB5|0.18|6",
@"glazing-cavity|Камера на стъклопакет|#EAF6FA|None||0.1|16",
@"spacer|Дистанционер на стъклопакет|#9AA5B1|None||0.1|16",
@"pvc-profile|PVC профил|#F5F5F5|None||0.25|3",
@"window-wood|Дървен профил на дограма|#E3C08A|WoodEnd|#8F6A34|0.25|68|0.4",
@"thermal-break|Прекъснат термомост (полиамид)|#2B2B2B|None||0.12|24",
@"window-sill|Подпрозоречна дъска|#EDEDED|None||0.2|20",
@"polycarbonate|Поликарбонат|#DCEFF5|Vertical|#7FB3C8|0.15|16",

@"# Уплътнители, лепила и крепежи",
@"sealant|Уплътнител (силикон, PU)|#111111|None||0.1|10",
@"backer-rod|Подложно въже|#F2F2F2|Foam|#9A9A9A|0.1|15|0.5",
@"expanding-tape|Предварително сгъстена уплътнителна лента|#3C3C3C|Rubber|#9A9A9A|0.1|15",
@"gasket|Гумено уплътнение (EPDM)|#1C1C1C|None||0.1|5",
@"bearing-pad|Еластомерна подложка (лагер)|#2E2E2E|Rubber|#8A8A8A|0.2|20",
@"joint-filler|Пълнеж на дилатационна фуга|#F3E7A8|Foam|#A8891F|0.12|20",
@"fire-stop|Противопожарно уплътнение|#E74C3C|Wool|#7B241C|0.15|30",
@"adhesive|Лепило, лепилен разтвор|#BDB7AB|None||0.1|5",
@"grout|Замонолитващ разтвор|#D0D0C8|Sand|#7A7A70|0.18|30",
@"tile-grout|Фугираща смес|#A9A9A9|None||0.1|3",
@"anchor|Дюбел, анкер|#5E6E7E|None||0.2|8",
@"chemical-anchor|Химически анкер|#A04000|None||0.15|14",

@"# Почви и насипи",
@"earth|Почва (естествен терен)|#EFE6DA|Earth|#7A5C3E|0.25|300",
@"backfill|Уплътнен обратен насип|#EADFCB|Earth|#8B6B3F|0.25|300|1.3",
@"topsoil|Хумус|#CDB893|Earth|#5E4A2A|0.25|200|0.8",
@"stabilized-soil|Стабилизирана почва|#E3D9C6|Aerated|#7A6A4A|0.25|200",
@"clay|Глина|#E2C9A6|Clay|#8B5E34|0.25|300",
@"sand|Пясък|#F5EBC8|Sand|#A89A5B|0.25|100",
@"sand-bedding|Пясъчна подложка|#F7EFD2|Sand|#B3A566|0.2|50",
@"gravel|Чакъл|#EEEEE8|Gravel|#777777|0.25|150",
@"drainage-gravel|Дренажен филтър (промит чакъл)|#F0EFEA|Gravel|#8A8A84|0.25|300|1.2",
@"crushed-stone|Трошен камък|#E3E1DA|Gravel|#5F5F58|0.25|200|0.7",
@"rock|Скала|#D5D5D0|Rock|#6B6B66|0.35|500",
@"water|Вода|#D6ECF7|Water|#3F8FBF|0.18|200",

@"# Пътища и външни настилки",
@"asphalt|Асфалтобетон – износващ пласт|#3A3A3A|Asphalt|#8C8C8C|0.25|40",
@"asphalt-binder|Асфалтобетон – биндер|#555555|Asphalt|#A0A0A0|0.25|60|1.3",
@"asphalt-base|Битумизирана основа|#6B6B6B|Asphalt|#B5B5B5|0.25|100|1.7",
@"road-base|Основа от трошен камък|#E3E1DA|Gravel|#5F5F58|0.25|300|0.8",
@"paving|Бетонови павета|#D4D4D4|Tile|#777777|0.25|60",
@"granite-setts|Гранитни павета|#9E9E9E|Stone|#4A4A4A|0.25|100|0.6",
@"sidewalk-slabs|Тротоарни плочи|#E0E0E0|Tile|#8A8A8A|0.25|50|1.5",
@"grass-paver|Паркинг елементи с тревна фуга|#BFD8A8|Tile|#5E8A3E|0.25|80",
@"curb|Бордюр|#EAEAEA|Dots|#7A7A7A|0.35|150",
@"rubber-paving|Ударопоглъщаща каучукова настилка|#B5523A|Rubber|#6E2A1A|0.2|40",

@"# Инсталации",
@"pipe-pvc|PVC тръба|#E67E22|None||0.2|3.2",
@"pipe-pp|PP / PPR тръба|#7F8C8D|None||0.2|4",
@"pipe-pe|PE-HD тръба|#1C1C1C|None||0.2|6",
@"pipe-steel|Стоманена тръба|#5E6E7E|None||0.25|4",
@"pipe-copper|Медна тръба|#C87533|None||0.2|1",
@"pipe-insulation|Тръбна изолация|#4A4A4A|Foam|#B0B0B0|0.12|13|0.5",
@"drain-pipe|Дренажна тръба|#F1C40F|None||0.2|5",
@"heating-pipe|Тръба за подово отопление|#C0392B|None||0.15|2",
@"duct|Въздуховод|#C6D0DA|None||0.18|0.8",
@"cable|Кабел|#2C3E50|None||0.15|10",
@"conduit|Гофрирана тръба|#95A5A6|None||0.12|20",
        };
        /// <summary>
        /// Ids of the default set, matched exactly and case-sensitively against the first field of
        /// the table rows. Starter follows this order and silently drops any id that has no row, so
        /// this array decides both the content and the order of the default set.
        /// </summary>
        public static readonly string[] StarterIds = {
            "concrete","plain-concrete","masonry","xps","wool","screed","plaster","bitumen","bitumen-top","vapour",
            "foil","primer","pvc","wood","steel","sheet-metal","gypsum","foam","sand","gravel","earth","sealant",
        };

        // Списъкът с категории се попълва от редовете "# Категория" в таблицата горе при същото парсване.
        private static List<DetailMaterial> _all;
        /// <summary>
        /// Both lists stay null until EnsureParsed runs, and _all doubles as the "already parsed"
        /// flag. _categories holds category names in the order their header rows appear, with no
        /// duplicate check.
        /// </summary>
        private static List<string> _categories;

        /// <summary>
        /// Builds both lists in one pass over Lines. A material's category is whichever header came
        /// last above it, so moving a row under another header changes its category.
        /// </summary>
        private static void EnsureParsed()
        {
            // A non-null _all means the table is already parsed, so every later call returns here
            // at once.
            if (_all != null)
            {
                return;
            }
            // Results are collected in locals and published only at the end. If a malformed row
            // throws, both fields stay null and the next call parses again from the start.
            var parsedMaterials = new List<DetailMaterial>();
            var parsedCategories = new List<string>();
            // Rows placed before the first header would get this empty category.
            var current = string.Empty;
            foreach (var line in Lines)
            {
                // Any row starting with "#" is read as a header, so no material id may begin with
                // that character.
                if (line.StartsWith("#"))
                {
                    // Drops the "#" and the surrounding spaces: "# Метали" becomes "Метали".
                    current = line.Substring(1).Trim();
                    // A header is kept even if no material row follows it, so such a category
                    // still appears in Categories.
                    parsedCategories.Add(current);
                    continue;
                }
                // Fields by position: 0 id, 1 name, 2 fill, 3 pattern, 4 pattern colour, 5 pen
                // weight, 6 thickness, 7 optional pattern scale. A field left blank between two
                // bars, as in the None rows, still counts, so later positions do not shift.
                var p = line.Split('|');
                // The pattern text must match a DetailPattern member name exactly, because
                // Enum.Parse here is case-sensitive and throws otherwise. Numbers use the
                // invariant culture, so "12.5" reads as twelve and a half even where the system
                // decimal separator is a comma. For example, "lean-concrete|…|0.25|100|1.4" splits
                // into 8 fields and gets PatternScale 1.4, while "concrete|…|0.35|160" splits into
                // 7 and gets 1.0. A row with fewer than 7 fields throws IndexOutOfRangeException.
                parsedMaterials.Add(new DetailMaterial
                {
                    Id = p[0], Category = current, Name = p[1], Fill = p[2],
                    Pattern = (DetailPattern)Enum.Parse(typeof(DetailPattern), p[3]), PatternColor = p[4],
                    Weight = double.Parse(p[5], CultureInfo.InvariantCulture), Thickness = double.Parse(p[6], CultureInfo.InvariantCulture),
                    PatternScale = p.Length > 7 ? double.Parse(p[7], CultureInfo.InvariantCulture) : 1.0,
                });
            }
            // The categories are assigned before _all, so by the time _all signals a finished
            // parse the category list is already set.
            _categories = parsedCategories;
            _all = parsedMaterials;
        }

        // Списъкът е само за четене, а материалите се връщат като копия (Clone), за да не се
        // променя самият каталог.
        public static System.Collections.Generic.IList<string> Categories { get { EnsureParsed(); return _categories.AsReadOnly(); } }

        /// <summary>
        /// Returns a fresh list in table order that callers may sort, filter or edit. Each call
        /// allocates one clone per row.
        /// </summary>
        public static List<DetailMaterial> All()
        {
            EnsureParsed();
            // The capacity is preset to the row count, because every cached entry is copied.
            var list = new List<DetailMaterial>(_all.Count);
            foreach (var m in _all)
            {
                // Each row is cloned here. Handing out m itself would let one caller's edit change
                // what every later call returns.
                list.Add(m.Clone());
            }
            return list;
        }

        /// <summary>
        /// Searches linearly with ordinal, case-sensitive equality; if ids repeat, the first
        /// matching row wins and is returned as a clone. A null or unknown id matches nothing,
        /// because every parsed id is a non-null string from Split.
        /// </summary>
        public static DetailMaterial Find(string id)
        {
            EnsureParsed();
            foreach (var m in _all)
            {
                if (m.Id == id)
                {
                    return m.Clone();
                }
            }
            // An unknown id yields null rather than an exception, and Starter relies on this to
            // skip ids.
            return null;
        }

        // Тесен стартов списък: конструктивните материали + основни изолации. Всичко останало е в библиотеката.
        public static List<DetailMaterial> Starter()
        {
            // Each Find call returns its own clone, so this list shares no objects with the cache
            // or with earlier calls. The order follows StarterIds, not the table: "xps" comes
            // before "plaster" here, although the table lists plaster first.
            var list = new List<DetailMaterial>();
            foreach (var id in StarterIds)
            {
                var m = Find(id);
                // Ids without a row are skipped, so the result can be shorter than the 22 entries
                // of StarterIds without any error.
                if (m != null)
                {
                    list.Add(m);
                }
            }
            return list;
        }
    }
}
