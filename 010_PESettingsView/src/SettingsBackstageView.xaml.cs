/*
 * Hosts the undo-limit field and a plugins card supplied by the application. Typed text is copied
 * into the field's value on key up, and every value change writes the limit to
 * UndoRedoExtension.LimitUndoRedo.
 */
using PEModel;
using PETheme.Controls;
using System.Windows;
using System.Windows.Input;

namespace PESettingsView
{
    /// <summary>
    /// Interaction logic for SettingsBackstageView.xaml
    /// </summary>
    public partial class SettingsBackstageView : BackstageItem
    {
        public SettingsBackstageView()
        {
            InitializeComponent();

            UndoRedoMovesNumericUpDown.KeyUp += OnUndoRedoMovesNumericUpDownKeyUp;
            UndoRedoMovesNumericUpDown.ValueChanged += OnUndoRedoMovesNumericUpDownValueChanged;
        }

        /// <summary>Картата на приставките — подготвя се от приложението.</summary>
        public object PluginsCard
        {
            get { return PluginsCardHost.Content; }
            set { PluginsCardHost.Content = value; }
        }

        private void OnUndoRedoMovesNumericUpDownKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            int i = 0;
            string s = UndoRedoMovesNumericUpDown.ContentText;
            // Clearing the text sets the value to 0. Text that does not parse as an integer, such
            // as "12a", leaves the value unchanged.
            if (string.IsNullOrEmpty(s))
            {
                UndoRedoMovesNumericUpDown.Value = 0;
                return;
            }
            if (int.TryParse(s, out i))
            {
                UndoRedoMovesNumericUpDown.Value = i;
                return;
            }
        }

        private void OnUndoRedoMovesNumericUpDownValueChanged(object sender, NumericValueChangedEventArgs e)
        {
            // Value is nullable, and the cast to int drops any fractional part.
            UndoRedoExtension.LimitUndoRedo = (int)UndoRedoMovesNumericUpDown.Value.Value;
        }
    }
}
