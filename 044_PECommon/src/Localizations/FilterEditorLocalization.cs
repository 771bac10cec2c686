/*
 * Supplies Bulgarian texts for a data grid's filter menu, grouping panel, search panel and column
 * chooser, each stored under the grid's localization key.
 */
using System.Collections.Generic;

namespace PECommon.Localizations
{
    internal class FilterEditorLocalization : LocalizationBase
    {
        /// <summary>
        /// Each key is added with Dictionary.Add, so filling the same dictionary twice, or together
        /// with another set that shares a key, throws ArgumentException and stops at that key.
        /// </summary>
        protected override void FillKeys(Dictionary<string, string> localizationDictionary)
        {
            // Prompt text for the grid's always-visible new row.
            localizationDictionary.Add("GridViewAlwaysVisibleNewRow", "Натисни тук за нов ред");
            localizationDictionary.Add("GridViewClearFilter", "Премахни");
            localizationDictionary.Add("GridViewFilter", "Филтър");
            // The words joining two filter conditions; GridViewFilterOr further down is the other
            // one.
            localizationDictionary.Add("GridViewFilterAnd", "и");
            localizationDictionary.Add("GridViewFilterContains", "Съдържат");
            localizationDictionary.Add("GridViewFilterDoesNotContain", "Не съдържат");
            localizationDictionary.Add("GridViewFilterEndsWith", "Завършват с");
            localizationDictionary.Add("GridViewFilterIsContainedIn", "Се съдържат в");
            localizationDictionary.Add("GridViewFilterIsEqualTo", "Са равни на");
            localizationDictionary.Add("GridViewFilterIsGreaterThan", "Са по - големи от");
            localizationDictionary.Add("GridViewFilterIsGreaterThanOrEqualTo", "Са по - големи или равни на");
            localizationDictionary.Add("GridViewFilterIsNotContainedIn", "Не се съдържат в");
            localizationDictionary.Add("GridViewFilterIsLessThan", "Са по - малки от");
            localizationDictionary.Add("GridViewFilterIsLessThanOrEqualTo", "Са по - малки или равни на");
            localizationDictionary.Add("GridViewFilterIsNotEqualTo", "Не са равни на");
            localizationDictionary.Add("GridViewFilterMatchCase", "С разлика в размера на буквите");
            localizationDictionary.Add("GridViewFilterOr", "или");
            localizationDictionary.Add("GridViewFilterSelectAll", "Избери всички");
            // Heading shown before the list of filter conditions.
            localizationDictionary.Add("GridViewFilterShowRowsWithValueThat", "Покажи редове със стойности, които:");
            localizationDictionary.Add("GridViewFilterStartsWith", "Започва с");
            // Labels for the null and empty tests.
            localizationDictionary.Add("GridViewFilterIsNull", "Са null");
            localizationDictionary.Add("GridViewFilterIsNotNull", "Не са null");
            localizationDictionary.Add("GridViewFilterIsEmpty", "Са празни");
            localizationDictionary.Add("GridViewFilterIsNotEmpty", "Не са празни");
            // Shown in the distinct-value list in place of a null value and of an empty string.
            localizationDictionary.Add("GridViewFilterDistinctValueNull", "[null]");
            localizationDictionary.Add("GridViewFilterDistinctValueStringEmpty", "[празна стойност]");
            // Texts for the grouping panel.
            localizationDictionary.Add("GridViewGroupPanelText", "Провлачи заглавието на колоната и го пусни за групиране");
            localizationDictionary.Add("GridViewGroupPanelTopText", "Заглавие на групата");
            localizationDictionary.Add("GridViewGroupPanelTopTextGrouped", "Групиране по:");
            // Heading of the full-text search panel.
            localizationDictionary.Add("GridViewSearchPanelTopText", "Пълен текст на търсене");
            // Tooltip of the column selection button.
            localizationDictionary.Add("GridViewColumnsSelectionButtonTooltip", "Избери колони");
        }
    }
}
