/*
 * Holds one line of a version's change list: its FeatureType decides which of the service's three
 * lists shows it, and Description is the text after the dash.
 */
namespace PEVersionService
{
    /// <summary>
    /// Модел на ред от описанието на версия
    /// </summary>
    public class FeatureModel
    {
        /// <summary>
        /// Тип на реда
        /// </summary>
        public FeatureType Type { get; set; }

        /// <summary>
        /// Описание на функцията, бъг-а или теста
        /// </summary>
        public string Description { get; set; }

        public FeatureModel() { }
    }
}
