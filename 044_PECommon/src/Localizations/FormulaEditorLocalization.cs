/*
 * Supplies Bulgarian names for the expression editor's categories of fields, functions, operators
 * and constants, plus the description of its insert-text command.
 */
using System.Collections.Generic;

namespace PECommon.Localizations
{
    internal class FormulaEditorLocalization : LocalizationBase
    {
        /// <summary>
        /// Added with Dictionary.Add like the grid texts, so none of these keys may already be in
        /// the shared dictionary.
        /// </summary>
        protected override void FillKeys(Dictionary<string, string> localizationDictionary)
        {
            localizationDictionary.Add("ExpressionEditor_Aggregate", "Броячи");
            localizationDictionary.Add("ExpressionEditor_Constants", "Константи");
            localizationDictionary.Add("ExpressionEditor_DateTime", "Дата и време");
            localizationDictionary.Add("ExpressionEditor_Fields", "Полета");
            localizationDictionary.Add("ExpressionEditor_Functions", "Функции");
            localizationDictionary.Add("ExpressionEditor_InsertTextCommand_Description", "Вмъкване на текст");
            localizationDictionary.Add("ExpressionEditor_Logical", "Логика");
            localizationDictionary.Add("ExpressionEditor_Math", "Математика");
            localizationDictionary.Add("ExpressionEditor_Operators", "Оператори");
            localizationDictionary.Add("ExpressionEditor_Other", "Други");
        }
    }
}
