/*
 * Central list of the element, attribute and value names used to read and write the file, plus the
 * per-section attribute lists that XdbRow.CreateFor copies into new rows. The names are compared
 * as exact strings, so each constant must match the file text character for character. Several
 * constants share identical text while serving different roles: Work, WorkTotal and ElementWork;
 * Cmp and ElementCmp; Type and ParameterType; Row and TypeRow. Changing one of them therefore does
 * not change its twin.
 */
using System;

namespace VelsaVo
{
    /// <summary>
    /// Структура на PEX-файл: имена на елементи, атрибути и cdata.
    /// </summary>
    public static class XdbSchema
    {
        public const string Root = "XDB";
        public const string VersionAttribute = "\u0432\u0435\u0440\u0441\u0438\u044f";
        public const string SupportedVersion = "2";

        public const string Info = "\u0418\u043d\u0444\u043e\u0440\u043c\u0430\u0446\u0438\u044f";
        public const string Parameters = "\u041f\u0430\u0440\u0430\u043c\u0435\u0442\u0440\u0438";
        public const string Parameter = "\u041f\u0430\u0440\u0430\u043c\u0435\u0442\u044a\u0440";
        public const string Cmp = "\u0421\u041c\u0420";
        public const string Work = "\u0422\u0440\u0443\u0434";
        public const string Materials = "\u041c\u0430\u0442\u0435\u0440\u0438\u0430\u043b\u0438";
        public const string Mechanization = "\u041c\u0435\u0445\u0430\u043d\u0438\u0437\u0430\u0446\u0438\u044f";
        public const string Services = "\u0423\u0441\u043b\u0443\u0433\u0438";
        public const string Row = "\u0420\u0435\u0434";

        public const string InfoName = "dbName";
        public const string InfoCode = "Code";
        public const string InfoDescription = "Description";
        public const string InfoAuthor = "Author";
        public const string InfoRevision = "Revison";

        /// <summary>
        /// Same text as Type below; one is used for parameter elements and the other for row
        /// attributes.
        /// </summary>
        public const string ParameterType = "\u0422\u0438\u043f";
        public const string ParameterValue = "\u0421\u0442\u043e\u0439\u043d\u043e\u0441\u0442";

        public const string Element = "\u0415\u043b\u0435\u043c\u0435\u043d\u0442";
        public const string Code = "\u041e\u0441\u043d\u043e\u0432\u0430\u043d\u0438\u0435";
        public const string Name = "\u0418\u043c\u0435";
        public const string Unit = "\u043c-\u043a\u0430";
        public const string LabourHours = "\u041d\u0432\u0440";
        public const string Price = "\u0426\u0435\u043d\u0430";
        /// <summary>
        /// Same text as Work and ElementWork; which one applies depends only on whether it names a
        /// section, an element value or an attribute.
        /// </summary>
        public const string WorkTotal = "\u0422\u0440\u0443\u0434";
        public const string MaterialTotal = "\u041c\u0430\u0442";
        public const string MechanizationTotal = "\u041c\u0435\u0445";
        public const string ServiceTotal = "\u0423\u0441\u043b";
        public const string AdditionalTotal = "\u0414\u043e\u043f";
        public const string Analysis = "\u0410\u043d\u0430\u043b\u0438\u0437";
        public const string Type = "\u0422\u0438\u043f";
        public const string Path = "Path";

        public const string Grade = "\u0421\u0442\u0435\u043f\u0435\u043d";
        public const string Rate = "\u0421\u0442\u0430\u0432\u043a\u0430";
        public const string Dsr = "\u0434\u0441\u0440";

        /// <summary>
        /// The type attribute holds either TypeBranch or TypeRow. XdbRow.IsBranch tests only for
        /// TypeBranch, so any other value counts as a plain row.
        /// </summary>
        public const string TypeBranch = "\u041a\u043b\u043e\u043d";
        public const string TypeRow = "\u0420\u0435\u0434";

        public const string ElementCmp = "\u0421\u041c\u0420";
        public const string ElementWork = "\u0422\u0440\u0443\u0434";
        public const string ElementMaterial = "\u041c\u0430\u0442\u0435\u0440\u0438\u0430\u043b";
        public const string ElementMechanization = "\u041c\u0435\u0445\u0430\u043d\u0438\u0437\u0430\u0446\u0438\u044f";
        public const string ElementService = "\u0423\u0441\u043b\u0443\u0433\u0430";

        public const string PercentWork = "dop-trd";
        public const string PercentMaterial = "dop-mtr";
        public const string PercentMechanization = "dop-mhn";
        public const string PercentService = "dop-usl";

        public const string TagWork = "be-an-tr-p";
        public const string TagMaterial = "be-an-mt-p";
        public const string TagMechanization = "be-an-mh-p";
        public const string TagService = "be-an-us-p";

        /// <summary>
        /// Work-item rows carry the full attribute list, including the per-category totals and the
        /// analysis text that XdbRow.GetResources decodes.
        /// </summary>
        public static readonly string[] CmpRowAttributes = new string[]
        {
            Element, Code, Name, Unit, LabourHours, Price, WorkTotal, MaterialTotal,
            MechanizationTotal, ServiceTotal, AdditionalTotal, Analysis, Type, Path
        };

        /// <summary>
        /// Labour rows have Grade and Rate instead of Unit and Price; XdbRow.LabourName combines
        /// the name with the Grade attribute.
        /// </summary>
        public static readonly string[] WorkRowAttributes = new string[]
        {
            Element, Code, Name, Grade, Rate, Type, Path
        };

        /// <summary>
        /// Material rows add Dsr between Unit and Price; the editor's defaults set it to "1.00".
        /// </summary>
        public static readonly string[] MaterialRowAttributes = new string[]
        {
            Element, Code, Name, Unit, Dsr, Price, Type, Path
        };

        /// <summary>
        /// Shared by mechanization and services, and used as the fallback for any section name that
        /// CreateFor does not recognize.
        /// </summary>
        public static readonly string[] PricedRowAttributes = new string[]
        {
            Element, Code, Name, Unit, Price, Type, Path
        };
    }
}
