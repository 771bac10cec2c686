/*
 * Creates the project info with placeholder texts for title, type, author, investor and
 * description, plus three custom fields numbered 1 to 3.
 */
using System;

namespace PEModel5
{
    public static class InfoFactory
    {
        public static InfoModel CreateInfoModel()
        {
            return new InfoModel()
            {
                Title = "[име на обекта]",
                Type = "[тип на обекта]",
                Author = "[автор на сметката]",
                Investor = "[инвеститор]",
                Description = "...\n...\n...",
                CustomPropertys = new System.Collections.ObjectModel.ObservableCollection<CustomPropertyModel>()
                {
                    CreateCustomPropety("Поле", "Стойност", 1),
                    CreateCustomPropety("Поле", "Стойност", 2),
                    CreateCustomPropety("Поле", "Стойност", 3)
                }
            };
        }

        /// <summary>
        /// Appends id to both texts after a space. Example: the defaults with id 2 give "Поле 2"
        /// and "Стойност 2", and the default id 0 gives "Поле 0".
        /// </summary>
        public static CustomPropertyModel CreateCustomPropety(string name = "Поле", string value = "Стойност", int id = 0)
        {
            return new CustomPropertyModel()
            {
                Name = string.Format("{0} {1}", name, id),
                Value = string.Format("{0} {1}", value, id)
            };
        }
    }
}
