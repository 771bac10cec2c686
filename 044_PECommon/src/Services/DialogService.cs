/*
 * The one facade through which the program shows its dialogs: alerts and yes/no confirmations go
 * to the theme's MessageDialog, the three-choice question to PropmptThreeChoiseDialog and the
 * unit conversion question to DimensionConvertDialog. All of them are shown modally, so a caller
 * has the answer (or its callback has run) when the call returns.
 */
using System;
using PEDimesionService;
using PETheme.Controls;

namespace PECommon.Services
{
    public static class DialogService
    {
        /// <summary>
        /// Съобщение с един бутон. The theme's message dialog keeps its own width, so width is
        /// accepted for the callers that pass it.
        /// </summary>
        public static void Alert(string message, string title, double width = 460)
        {
            MessageDialog.Alert(message, title);
        }

        /// <summary>
        /// Въпрос Да/Не. onClosed gets DialogResult true for Да, false for Не and null when the
        /// window is closed without an answer.
        /// </summary>
        public static void Confirm(string title, string message, EventHandler<WindowClosedEventArgs> onClosed, double width = 460)
        {
            bool? result = MessageDialog.Confirm(message, title);

            if (onClosed != null)
                onClosed(null, new WindowClosedEventArgs(result, null));
        }

        /// <summary>
        /// Въпрос с три възможности; след потвърждение изпълнява действието на избраната.
        /// </summary>
        public static void PropmptThreeChoiseDialog(string question, string option1, string option2, string option3,
            Action action1, Action action2, Action action3)
        {
            var dialog = new PropmptThreeChoiseDialog(question, option1, option2, option3);
            if (dialog.ShowDialog() != true)
                return;

            switch (dialog.SelectedOption)
            {
                case 1:
                    action1?.Invoke();
                    break;
                case 2:
                    action2?.Invoke();
                    break;
                case 3:
                    action3?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Пита как да се конвертира ресурс от дименсия oldDimension. Only an accepted dialog
        /// writes newDimension and coefficient; a cancelled one leaves both as they were.
        /// </summary>
        public static void PromptForUnitConversion(string title, string question, string option1, string option2,
            string oldDimension, DimensionService dimensionService, ref string newDimension, ref double coefficient,
            string suggestedDimension = null)
        {
            var dialog = new DimensionConvertDialog(oldDimension, dimensionService, title, question, option1, option2, suggestedDimension);
            if (dialog.ShowDialog() != true)
                return;

            newDimension = dialog.NewDimension;
            coefficient = dialog.Coeficient;
        }
    }
}
