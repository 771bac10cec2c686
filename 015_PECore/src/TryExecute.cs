/*
 * Runs caller-supplied actions and passes any exception to ErrorTrace.Report, with the caller's
 * member name, file name and current operation title, instead of letting it propagate. Variants
 * run the action inline, only when a condition holds, on a BackgroundWorker with steps before and
 * after, on the UI dispatcher, or on a Task. Each variant goes through ThisCode, so every failure
 * is reported the same way.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PECore
{
    /// <summary>
    /// Помощен клас за справяне с изключения
    /// </summary>
    public static class TryExecute
    {
        /// <summary>
        /// Обозначава заглавието на критичната операция, която се изпълнява.
        /// Попада в трасето на грешката. Операциите могат да са вложени - във всеки момент
        /// се знае коя е текущата.
        /// </summary>
        [ThreadStatic]
        static string currentOperation;

        /// <summary>Изпълнява критичен код като задава на каква операция отговаря в съобщението за грешка.</summary>
        public static void ThisCriticalCode(string operationTitle, Action action,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath] string callerFilePath = null)
        {
            // Saved and restored in finally so titles nest. With "Save" around "Export", an error
            // inside Export is reported as Export and later ones as Save, even if Export threw.
            // The field is per thread, so actions sent to other threads do not see it.
            string previous = currentOperation;
            currentOperation = operationTitle;
            try { ThisCode(action, callerMemberName, callerFilePath); }
            finally { currentOperation = previous; }
        }

        /// <summary>Изпълнява дадения код, като улавя ексепшън и го предава на регистъра на грешките.
        /// Не замества валидацията - тя трябва да съществува под всички обстоятелства.</summary>
        public static void ThisCode(Action action,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath] string callerFilePath = null)
        {
            try
            {
                // Exceptions never propagate, so the caller carries on as if the action had
                // completed.
                action();
            }
            catch (Exception ex)
            {
                PrintError(ex, callerMemberName, callerFilePath);
            }
        }

        /// <summary>Изпълнява *action* само ако е валидно условието.</summary>
        public static void ThisCodeIf(bool condition, Action action,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath] string callerFilePath = null)
        {
            // When the condition is false nothing runs and nothing is reported.
            if (condition)
                ThisCode(action, callerMemberName, callerFilePath);
        }

        /// <summary>Изпълнява дадения код на фонова нишка, с действия преди и след него.</summary>
        public static void ThisCode(Action action,
            Action beforeAction, Action afterAction,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath] string callerFilePath = null)
        {
            // beforeAction runs synchronously on the calling thread, action on a pool thread, and
            // afterAction in RunWorkerCompleted. Each is wrapped on its own, so a failure in
            // action still lets afterAction run; null steps are skipped.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate (object o, DoWorkEventArgs ea) {
                if (action != null) ThisCode(action, callerMemberName, callerFilePath);
            };
            worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs ea) {
                if (afterAction != null) ThisCode(afterAction, callerMemberName, callerFilePath);
            };
            if (beforeAction != null) ThisCode(beforeAction, callerMemberName, callerFilePath);
            worker.RunWorkerAsync();
        }

        /// <summary>Изпълнява дадения код в UI thread.</summary>
        public static void ThisInUI(Action action,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath] string callerFilePath = null)
        {
            // Queues the action and returns at once; needs Application.Current, and any exception
            // is reported from the UI thread.
            if (action != null)
                Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                    ThisCode(action, callerMemberName, callerFilePath);
                }));
        }

        /// <summary>Изпълнява дадения код на отделна нишка</summary>
        public static void ThisAsyncCode(Action action,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath] string callerFilePath = null)
        {
            // The null check runs inside the task, so a null action still schedules an empty task.
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                if (action != null) ThisCode(action, callerMemberName, callerFilePath);
            });
        }

        /// <summary>Предава грешката на централния регистър заедно с операцията и мястото на извикване.</summary>
        static void PrintError(Exception exception,
            string callerMemberName,
            string callerFilePath)
        {
            // Only the file name of the caller path is passed. currentOperation is read on the
            // current thread, so for pool-thread variants it is that thread's own value.
            ErrorTrace.Report(exception, currentOperation, callerMemberName, Path.GetFileName(callerFilePath));
        }
    }
}
