/*
 * Fills a new InfoModel with bracketed placeholder texts, so a new estimate shows editable fields
 * from the start.
 */
namespace PEModel4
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
            return new InfoModel
            {
                Title = "[име на обекта]",
                Type = "[тип на обекта]",
                Author = "[автор на сметката]",
                Investor = "[инвеститор]",
                Description = "...\n...\n..."
            };
        }
    }
}
