/*
 * Creates the standard surcharge definitions, each with a code, name, description, level and a
 * default percentage with its allowed range. Percentages are fractions, so 0.2 stands for 20%.
 * Every call returns a new AddonModel, so collections built from these methods never share an
 * instance. Create builds the default set, which holds the VAT and contingency addons.
 */
using PECore;
using System.Collections.ObjectModel;

namespace PEModel5
{
    /// <summary>
    /// Статичен клас, който управлява създаването на данни свързани с допълнителните цени.
    /// </summary>
    public static class AddonFactory
    {
        /// <summary>
        /// Създава ДДС доциртелна цена.
        /// </summary>
        public static AddonModel CreateDDSAddon()
        {
            // VAT is the only addon here at project level; all the others are row addons. Its
            // default of 0.2 lies inside the range 0.1 to 0.3.
            return new AddonModel
            {
                Code = "ДДС",
                Name = "Данък добавена стойност",
                Description = "Данък добавена стойност, който е 20% върху крайната цена с печалба.",
                AddonLavel = AddonLavelType.N3,
                Percentege = 0.2,
                PercentegeMinimum = 0.1,
                PercentegeMaximum = 0.3,
            };
        }

        /// <summary>
        /// Създава Непредвидени доциртелна цена.
        /// </summary>
        public static AddonModel CreateUnexpectedAddon()
        {
            // Contingencies default to 0.1 and may be lowered to zero, up to a maximum of 0.2.
            return new AddonModel
            {
                Code = "Непр.",
                Name = "Непредвидени разходи",
                Description = "Това е процент за непредвидените разходи.",
                AddonLavel = AddonLavelType.N1,
                Percentege = 0.1,
                PercentegeMinimum = 0.0,
                PercentegeMaximum = 0.2,
            };
        }

        /// <summary>
        /// Sazdava vseki std nabor ot nadbavki.
        /// </summary>
        public static ObservableCollection<AddonModel> Create()
        {
            // The collection initializer adds fresh VAT and contingency addons, in that order.
            return new ObservableCollection<AddonModel>
            {
                CreateDDSAddon(),
                CreateUnexpectedAddon(),
            };
        }
    }
}
