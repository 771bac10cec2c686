/*
 * Holds one row of the acts table as a fixed array of display strings, together with the act it
 * belongs to and its position among that act's rows. Because the grid binds to individual array
 * elements, which give no change notices of their own, callers overwrite cells in place and then
 * call Refresh so the grid re-reads the whole array.
 */
using System.ComponentModel;
using PEActs;

namespace PEActsView
{
    /// <summary>
    /// Един ред от таблицата "Актове" - първият ред на акт или следващ ред СМР
    /// към същия акт. Клетките са свой масив; <see cref="Refresh"/> съобщава
    /// на таблицата, че са сменени.
    /// </summary>
    public sealed class ActGridRow : INotifyPropertyChanged
    {
        public ActGridRow()
        {
            // Cells start as empty strings rather than null, so whitespace checks and text
            // comparisons never meet null; a table built with more than 24 columns would index
            // past this array.
            Cells = new string[24];
            for (int index = 0; index < Cells.Length; index++)
            {
                Cells[index] = string.Empty;
            }
        }

        /// <summary>
        /// Null for a row the user typed into the empty bottom row, until ApplyRows creates an act
        /// for it.
        /// </summary>
        public ActModel Act
        {
            get;
            set;
        }

        /// <summary>0 за акта, положителен - за следващите му редове СМР.</summary>
        public int RowIndex
        {
            get;
            set;
        }

        public string[] Cells
        {
            get; private set;
        }

        /// <summary>Освежава клетките на реда в таблицата.</summary>
        public void Refresh()
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("Cells"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
