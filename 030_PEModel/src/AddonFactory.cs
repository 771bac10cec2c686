/*
 * Creates the standard surcharge definitions, each with a code, name, description, level and a
 * default percentage with its allowed range. Percentages are fractions, so 0.2 stands for 20%.
 * Every call returns a new AddonModel, so collections built from these methods never share an
 * instance. Create builds the default set, which holds only the VAT and contingency addons. The
 * winter, temporary construction, management and discount addons are only produced by their own
 * methods.
 */
using PECore;
using System.Collections.ObjectModel;

namespace PEModel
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

        // <summary>
        /// Създава надбавка за зимни кадри.
        /// </summary>
        public static AddonModel CreateWinterAddon()
        {
            return new AddonModel
            {
                Code = "ЗК",
                Name = "Зимни кадри",
                Description = "Зимни кадри.",
                AddonLavel = AddonLavelType.N1,
                Percentege = 0.2,
                PercentegeMinimum = 0.1,
                PercentegeMaximum = 0.3,
            };
        }

        // <summary>
        /// Създава надбавка за временно строителство.
        /// </summary>
        public static AddonModel CreateTemporaryConstructionAddon()
        {
            // This addon has the highest default of the set, 0.25, allowed between 0.1 and 0.35.
            return new AddonModel
            {
                Code = "ВС",
                Name = "Временно строителство",
                Description = "Временно строителство.",
                AddonLavel = AddonLavelType.N1,
                Percentege = 0.25,
                PercentegeMinimum = 0.1,
                PercentegeMaximum = 0.35,
            };
        }

        // <summary>
        /// Създава надбавка за менаджмънт.
        /// </summary>
        public static AddonModel CreateManagmentAddon()
        {
            return new AddonModel
            {
                Code = "Мен.",
                Name = "Мениджмънт",
                Description = "Разходи за мениджмънт на целият обект.",
                AddonLavel = AddonLavelType.N1,
                Percentege = 0.2,
                PercentegeMinimum = 0.1,
                PercentegeMaximum = 0.3,
            };
        }

        // <summary>
        /// Създава надбавка за отстъпка.
        /// </summary>
        public static AddonModel CreatePromotionAddon()
        {
            // The discount works with negative fractions. The default -0.1 takes 10% off, and the
            // range -0.3 to 0 allows no positive value.
            return new AddonModel
            {
                Code = "Отс.",
                Name = "Отстъпка",
                Description = "Отстъпка от цената, която обикновенно се дава с отрицателен процент или сума.",
                AddonLavel = AddonLavelType.N1,
                Percentege = -0.1,
                PercentegeMinimum = -0.3,
                PercentegeMaximum = 0.0,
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
