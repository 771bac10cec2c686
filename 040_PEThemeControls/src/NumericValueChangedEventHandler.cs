/*
 * Delegate for handlers that receive the sender and a NumericValueChangedEventArgs.
 */
namespace PETheme.Controls
{
    public delegate void NumericValueChangedEventHandler(object sender, NumericValueChangedEventArgs e);

}
