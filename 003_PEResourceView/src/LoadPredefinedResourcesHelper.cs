/*
 * Fills a PredefinedResources model with work, material and mechanization entries read from three
 * encrypted, tab-separated text files. The single public extension method LoadFromCryptFiles runs
 * the steps in a fixed order: check the model and its three collections, check that every file
 * exists, clear all three collections, then load work, materials and mechanization in turn. Each
 * loader reads the whole file, decrypts it with EncryptionHelper, splits it into lines and cells,
 * and appends one entry per line that has enough cells. Numeric cells go through
 * ParsingHelper.SafeDoubleParse rather than a plain parse.
 */
using PECore;
using PEDataBaseModel;
using System;

namespace PEResourceView
{
    public static class LoadPredefinedResourcesHelper
    {
        /// <summary>
        /// Зарежда Предефинирани ресурси от криптиран файл.
        /// </summary>
        /// <param name="predefinedResourcesModel">Моделатат да приеме ресурсите.</param>
        /// <param name="workDataBasePath">Път за базата-Труд.</param>
        /// <param name="materialDataBasePath">Път за базата-Материали.</param>
        /// <param name="mechanizationDataBasePath">Път за базата-Механизация.</param>
        public static void LoadFromCryptFiles(this PredefinedResources predefinedResourcesModel,
            string workDataBasePath, string materialDataBasePath, string mechanizationDataBasePath)
        {
            //Първо трябва да се направят валидации на параметрите, защото делонето започва от тук.
            ValidatePredefinedResourcesModel(predefinedResourcesModel);
            // All three paths are checked before anything is cleared, so a missing file throws
            // FileNotFoundException while the model still holds whatever it had before the call.
            ValidatePathsForDataBases(workDataBasePath, materialDataBasePath, mechanizationDataBasePath);

            //Второ трябва да се изпразни вече напълнената, а може и не, базата с данни.
            ClearModelData(predefinedResourcesModel);

            //Накрая трябва да се датагружи.
            LoadWorkResources(predefinedResourcesModel, workDataBasePath);
            // The loads run one after another with no rollback: if reading or decrypting the
            // material file throws here, the work base has already been refilled and the other two
            // stay empty.
            LoadMaterialResources(predefinedResourcesModel, materialDataBasePath);
            LoadMechanizationResources(predefinedResourcesModel, mechanizationDataBasePath);
        }

        /// <summary>
        /// Валидира модела, ако е невалиден създава изключение.
        /// </summary>
        /// <param name="predefinedResourcesModel">Модела, който иска да работи с реусрси.</param>
        private static void ValidatePredefinedResourcesModel(PredefinedResources predefinedResourcesModel)
        {
            // One check covers the model and its three collections, and whichever of them is null,
            // the exception names the model parameter. Clearing and loading below dereference all
            // four, so all four must be non-null.
            if (predefinedResourcesModel == null || predefinedResourcesModel.WorkBase == null ||
                predefinedResourcesModel.MaterialBase == null || predefinedResourcesModel.MechanizationBase == null)
            {
                throw new ArgumentNullException(nameof(predefinedResourcesModel));
            }
        }

        /// <summary>
        /// Валидира входните параметри. Ако някои от тях е невалиден създава изключение.
        /// </summary>
        /// <param name="workDataBasePath">Път за базата-Труд.</param>
        /// <param name="materialDataBasePath">Път за базата-Материали.</param>
        /// <param name="mechanizationDataBasePath">Път за базата-Механизация.</param>
        private static void ValidatePathsForDataBases(string workDataBasePath, string materialDataBasePath, string mechanizationDataBasePath)
        {
            // File.Exists returns false for null, empty or unreachable paths as well as for
            // missing files, so all of these end as FileNotFoundException carrying the path as its
            // message; the work path is tested first, then materials, then mechanization.
            if (!System.IO.File.Exists(workDataBasePath))
            {
                throw new System.IO.FileNotFoundException(workDataBasePath);
            }
            if (!System.IO.File.Exists(materialDataBasePath))
            {
                throw new System.IO.FileNotFoundException(materialDataBasePath);
            }
            if (!System.IO.File.Exists(mechanizationDataBasePath))
            {
                throw new System.IO.FileNotFoundException(mechanizationDataBasePath);
            }
        }

        /// <summary>
        /// Изпразва базата с данни, в случай че не е празна.
        /// </summary>
        /// <param name="predefinedResourcesModel">Моделът, който иска да работи с реусрси.</param>
        private static void ClearModelData(PredefinedResources predefinedResourcesModel)
        {
            // Clearing comes before loading, so a repeated call replaces the entries instead of
            // appending a second copy of every row.
            predefinedResourcesModel.WorkBase.Clear();
            predefinedResourcesModel.MaterialBase.Clear();
            predefinedResourcesModel.MechanizationBase.Clear();
        }

        /// <summary>
        /// Записва ресурсите-Труд
        /// </summary>
        /// <param name="predefinedResourcesModel">Ресурсите, в които ще се запази реусрса.</param>
        /// <param name="workDataBasePath">Пътя на ресурса-Труд.</param>
        private static void LoadWorkResources(PredefinedResources predefinedResourcesModel, string workDataBasePath)
        {
            // The whole file is read as text and decrypted in one piece, and the decrypted text is
            // then treated as one resource per line.
            string data = EncryptionHelper.Decrypt(System.IO.File.ReadAllText(workDataBasePath));

            //Разменете 2 символи за да станат цели редове.
            string[] rows = data.Replace("\r", "").Split('\n');

            //Всеки ред го разбивате на частит, като ги записвате там трябва.
            foreach (var item in rows)
            {
                // Every carriage return is removed before the split, so CRLF and LF files break
                // into the same lines. A blank line, such as the one after a trailing newline,
                // gives a single cell and fails the length check below, so it is skipped.
                string[] cells = item.Split('\t');

                // Work needs only a code and a name. Further cells are ignored, a line with fewer
                // than two cells is dropped silently, and duplicate codes are added as they come.
                if (cells.Length >= 2)
                {
                    string tempCode = cells[0];
                    string tempName = cells[1];
                    predefinedResourcesModel.WorkBase.Add(new PredefinedWork() { Code = tempCode, Name = tempName });
                }
            }
        }

        /// <summary>
        /// Записва ресурсите-Материали
        /// </summary>
        /// <param name="predefinedResourcesModel">Ресурсите, в които ще се запази реусрса.</param>
        /// <param name="materialDataBasePath">Пътя на ресурса-Материали.</param>
        private static void LoadMaterialResources(PredefinedResources predefinedResourcesModel, string materialDataBasePath)
        {
            string data = EncryptionHelper.Decrypt(System.IO.File.ReadAllText(materialDataBasePath));

            //Разменете 2 символи за да станат цели редове.
            string[] rows = data.Replace("\r", "").Split('\n');

            //Всеки ред го разбивате на частит, като ги записвате там трябва.
            foreach (var item in rows)
            {
                string[] cells = item.Split('\t');

                // Material lines need four cells: code, name, dimension and the Dsr value in the
                // fourth. Shorter lines are skipped and extra cells are ignored.
                if (cells.Length >= 4)
                {
                    string tempCode = cells[0];
                    string tempName = cells[1];
                    string tempDimension = cells[2];
                    double tempDsr = ParsingHelper.SafeDoubleParse(cells[3], nameof(LoadMaterialResources));//Парсовете на всичкио трябва да са с възможност да не гърми програмата.

                    predefinedResourcesModel.MaterialBase.Add(new PredefinedMaterial()
                    {
                        Code = tempCode,
                        Name = tempName,
                        Dimension = tempDimension,
                        Dsr = tempDsr
                    });
                }
            }
        }

        /// <summary>
        /// Записва ресурсите-Механизации
        /// </summary>
        /// <param name="predefinedResourcesModel">Ресурсите, в които ще се запази реусрса.</param>
        /// <param name="mechanizationDataBasePath">Пътя на ресурса-Механизации.</param>
        private static void LoadMechanizationResources(PredefinedResources predefinedResourcesModel, string mechanizationDataBasePath)
        {
            string data = EncryptionHelper.Decrypt(System.IO.File.ReadAllText(mechanizationDataBasePath));

            //Разменете 2 символи за да станат цели редове.
            string[] rows = data.Replace("\r", "").Split('\n');

            //Всеки ред го разбивате на частит, като ги записвате там трябва.
            foreach (var item in rows)
            {
                string[] cells = item.Split('\t');

                // Mechanization lines need seven cells: code, name and dimension, then Asg, Asm,
                // Apg and Apor as numbers in cells four to seven.
                if (cells.Length >= 7)
                {
                    string tempCode = cells[0];
                    string tempName = cells[1];
                    string tempDimension = cells[2];
                    double tempAsg = ParsingHelper.SafeDoubleParse(cells[3], nameof(LoadMechanizationResources));//Парсовете на всичкио трябва да са с възможност да не гърми програмата.
                    double tempAsm = ParsingHelper.SafeDoubleParse(cells[4], nameof(LoadMechanizationResources));
                    // The percent sign is removed before parsing, so a cell of "12%" becomes "12"
                    // and is stored as 12, not 0.12. Asg and Asm get no such stripping.
                    double tempApg = ParsingHelper.SafeDoubleParse(cells[5].Replace("%", ""), nameof(LoadMechanizationResources));
                    double tempApor = ParsingHelper.SafeDoubleParse(cells[6].Replace("%", ""), nameof(LoadMechanizationResources));

                    predefinedResourcesModel.MechanizationBase.Add(new PredefinedMechanization()
                    {
                        Code = tempCode,
                        Name = tempName,
                        Dimension = tempDimension,
                        Asg = tempAsg,
                        Asm = tempAsm,
                        Apg = tempApg,
                        Apor = tempApor
                    });
                }
            }
        }
    }
}
