/*
 * Checks that every column name Config currently requires appears in the header map, adding one
 * Error message per missing name; an empty list means all were found.
 */
using System.Collections.Generic;

using PECore;

namespace PEImports
{
    internal class ColumnValidator : ValidationBase<Dictionary<string, int>>
    {
        /// <summary>
        /// Names are checked against the last version set, which is why CanDeserialize runs the
        /// version check before this one.
        /// </summary>
        public override List<ValidationMessageModel> Validate(Dictionary<string, int> content)
        {
            var result = new List<ValidationMessageModel>();

            AddErrorIfColumnIsMissing(Config.VidColumn, content, result);
            AddErrorIfColumnIsMissing(Config.Pora4kiColumn, content, result);
            AddErrorIfColumnIsMissing(Config.ImeColumn, content, result);
            AddErrorIfColumnIsMissing(Config.MqrkaColumn, content, result);
            AddErrorIfColumnIsMissing(Config.KvoColumn, content, result);
            AddErrorIfColumnIsMissing(Config.NivoColumn, content, result);
            AddErrorIfColumnIsMissing(Config.CenaColumn, content, result);

            return result;
        }

        private void AddErrorIfColumnIsMissing(string columnName,
                                                Dictionary<string, int> columns,
                                                List<ValidationMessageModel> validationMessages
            )
        {
            if (columns.ContainsKey(columnName)) return;
            // An empty name counts as not required, which is how the 2010 layout skips the type
            // and level columns it lacks.
            if (string.IsNullOrEmpty(columnName)) return;

            var error = new ValidationMessageModel()
            {
                ErrorType = ValidationType.Error,
                Message = string.Format("Колоната [{0}] не е добавена", columnName)
            };

            validationMessages.Add(error);
        }
    }
}
