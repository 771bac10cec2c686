/*
 * Base for localization sets that add their key and text pairs to a shared dictionary; Fill checks
 * the dictionary for null before it calls the subclass's FillKeys.
 */
using System;
using System.Collections.Generic;

namespace PECommon.Localizations
{
    public abstract class LocalizationBase
    {
        /// <summary>
        /// The overrides shown use Dictionary.Add, which throws on a key that is already present.
        /// </summary>
        protected abstract void FillKeys(Dictionary<string, string> localizationDictionary);

        internal void Fill(Dictionary<string, string> localizationDictionary)
        {
            Validate(localizationDictionary);
            FillKeys(localizationDictionary);
        }

        private void Validate(Dictionary<string, string> localizationDictionary)
        {
            if (localizationDictionary == null)
            {
                throw new ArgumentNullException("localizationDictionary не е инициализирано.");
            }
        }
    }
}
