/*
 * Fills a new InfoModel with bracketed placeholder texts and three numbered custom properties, so
 * a new estimate shows editable fields from the start.
 */
using System.Collections.ObjectModel;

namespace PEModel
{
    /// <summary>
    /// Factory клас за обекти тип InfoModel.
    /// </summary>
    public static class InfoFactory
    {
        /// <summary>
        /// Създаване на обект от тип InfoModel с предварително зададени стойности
        /// за не празни полета.
        /// </summary>
        public static InfoModel CreateInfoModel()
        {
            // The description holds three placeholder lines separated by line breaks.
            return new InfoModel
            {
                Title = "[име на обекта]",
                Type = "[тип на обекта]",
                Author = "[автор на сметката]",
                Investor = "[инвеститор]",
                Description = "...\n...\n...",
                CustomPropertys = new ObservableCollection<CustomPropertyModel>
                {
                    CreateCustomPropety("Поле", "Стойност", 1),
                    CreateCustomPropety("Поле", "Стойност", 2),
                    CreateCustomPropety("Поле", "Стойност", 3),
                }
            };
        }

        /// <summary>
        /// Създаване на обект от тип CustomPropertyModel.
        /// </summary>
        /// <param name="name">Име на потребителско свойство. Пример: Потребителско поле 01. </param>
        /// <param name="value">Стойност на потребителско свойство. Пример: Стойност 01. </param>
        /// <param name="id">Пореден номер.</param>
        /// <returns></returns>
        public static CustomPropertyModel CreateCustomPropety(string name = "Поле", string value = "Стойност", int id = 0)
        {
            // The number is added after a space to both the name and the value. Example: name
            // "Поле", value "Стойност" and id 2 give "Поле 2" and "Стойност 2". With all defaults,
            // the id is 0.
            return new CustomPropertyModel
            {
                Name = string.Format("{0} {1}", name, id),
                Value = string.Format("{0} {1}", value, id)
            };
        }
    }
}
