/*
 * Holds the shared, mutable column names that the parsers and validators use to find cells, along
 * with the fixed type markers found in the type column. DetectVersion reads the header row to pick
 * an export version, and SetVersion rewrites the column names for it. Because this state is
 * static, every import in the process sees the last version set.
 */
using System.Linq;

namespace PEImports
{
    // Базовия клас за импорт винаги е на версия 2005   
    static class Config
    {    
        /// <summary>
        /// These are the values a line's type cell holds after BuildingImport normalizes it; "о"
        /// marks a row and "в" marks a clone.
        /// </summary>
        public const string RowType = "о";
        public const string CloneType = "в";
        public const string ResourceWorkType = "рт";
        public const string ResourceMaterialType = "рм";
        public const string ResourceMechanizationType = "ре";

        public static string VidColumn = "вид";
        public static string Pora4kiColumn = "поръчка";
        public static string ImeColumn = "име";
        public static string MqrkaColumn = "мярка";
        public static string KvoColumn = "к-во";
        public static string NivoColumn = "ниво";
        public static string CenaColumn = "цена";
        public static string StoinostColumn = string.Empty;

        /// <summary>
        /// Matching is on whole, case-sensitive header cells of the first element, which must
        /// exist. The order of the tests decides the result: "шифър" selects 2008 and "Шифър"
        /// selects 2008a, and any header without "ниво" that fails the earlier tests counts as
        /// 2010. None results only for a header that contains "ниво" yet matches none of the first
        /// three tests. Example: a header of Шифър, ном., вид, име is 2008a, while one of Шифър,
        /// име, мярка is 2010.
        /// </summary>
        public static BuildingVersion DetectVersion(string[] rows)
        {
            var columns = rows[0].Split('\t');

            if (columns.Contains("поръчка") && columns.Contains("ниво"))
            {
                //2005
                return BuildingVersion.v2005;
            }
            else if (columns.Contains("шифър") && columns.Contains("ном.") && columns.Contains("вид"))
            {
                //2008
                return BuildingVersion.v2008;
            }
            else if (columns.Contains("Шифър") && columns.Contains("ном.") && columns.Contains("вид"))
            {
                //2008а
                return BuildingVersion.v2008a;
            }
            else if (!columns.Contains("ниво"))
            {
                //2010
                return BuildingVersion.v2010;
            }
            else
            {
                //друга версия
                return BuildingVersion.None;
            }
        }        

        /// <summary>
        /// None matches no case and leaves the names unchanged. The 2010 case empties VidColumn and
        /// NivoColumn; BuildingImport reads that as the signal to parse lines the 2010 way, and
        /// ColumnValidator reads it as columns not to require.
        /// </summary>
        public static void SetVersion(BuildingVersion version)
        {
            switch (version)
            {
                case BuildingVersion.v2005:
                    {
                        VidColumn = "вид";
                        NivoColumn = "ниво";
                        Pora4kiColumn = "поръчка";
                        ImeColumn = "име";
                        MqrkaColumn = "мярка";
                        KvoColumn = "к-во";
                        CenaColumn = "цена";
                    }
                    break;
                case BuildingVersion.v2008:
                    {
                        VidColumn = "вид";
                        NivoColumn = "ном.";
                        Pora4kiColumn = "шифър";
                        ImeColumn = "име";
                        MqrkaColumn = "мярка";
                        KvoColumn = "к-во";
                        CenaColumn = "цена";
                    }
                    break;
                case BuildingVersion.v2008a:
                    {
                        VidColumn = "вид";
                        NivoColumn = "ном.";
                        Pora4kiColumn = "Шифър";
                        ImeColumn = "име";
                        MqrkaColumn = "мярка";
                        KvoColumn = "к-во";
                        CenaColumn = "цена";
                    }
                    break;
                case BuildingVersion.v2010:
                    {
                        VidColumn = string.Empty;
                        NivoColumn = string.Empty;
                        Pora4kiColumn = "Шифър";
                        ImeColumn = "име";
                        MqrkaColumn = "мярка";
                        KvoColumn = "к-во";
                        CenaColumn = "цена";
                        StoinostColumn = "Стойност";
                    }
                    break;                
            }
        }
    }
}
