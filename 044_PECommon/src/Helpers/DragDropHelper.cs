/*
 * Declares an attached bool property, IsDragOver, that any DependencyObject can carry and that
 * defaults to false. The static Set/Get pair follows the WPF attached-property convention, so both
 * XAML and code can read and write it on an element.
 */
using System.Windows;

namespace PECommon.Helpers
{
    public class DragDropHelper
    {
        /// <summary>
        /// Да се покаже ли че обекта е в Drag&Drop състояние.
        /// </summary>
        public static readonly DependencyProperty IsDragOverProperty =
            DependencyProperty.RegisterAttached(
              "IsDragOver",
              typeof(bool),
              typeof(DragDropHelper),
              new PropertyMetadata(false));

        /// <summary>
        /// Да се покаже ли че обекта е в Drag&Drop състояние.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetIsDragOver(DependencyObject element, bool value)
        {
            // The flag is stored on the element through SetValue, so each element keeps its own
            // value independently.
            element.SetValue(IsDragOverProperty, value);
        }

        /// <summary>
        /// Да се покаже ли че обекта е в Drag&Drop състояние.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool GetIsDragOver(DependencyObject element)
        {
            return (bool)element.GetValue(IsDragOverProperty);
        }
    }
}
