/*
 * Small helpers. WatchMethod times an action with a Stopwatch and prints either the tick count or
 * the exception message to the console. Two exception types mark parsing and clipboard failures,
 * and ListHelper appends several values at once and sorts an ObservableCollection in place.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Management;
using System.Windows.Threading;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace PECore
{
    /// <summary>
    /// Измерва колко тика отнема изпълнението на дадено действие
    /// и отпечатва резултата на конзолата.
    /// </summary>
    /// <example>
    /// WatchMethod.Run("Методът за смяна на перото", delegate() {
    ///     // частта от програмата за измерване
    ///     pen1.replaceWith(pen2);
    /// });
    /// </example>
    public static class WatchMethod
    {
        /// <summary>
        /// Format {0} is the name and {1} the ticks; this unnamed variant uses only {1}.
        /// </summary>
        static string PrintTicksMessage = "Метода е изпълнен за {1:n0} ticks";
        static string PrintTicksMessageWithName = "Метода '{0}' е изпълнен за {1:n0} ticks";

        /// <summary>
        /// Any exception from the action is caught and only its message is printed; no time is
        /// printed then, because PrintTicks runs after the action.
        /// </summary>
        public static void Run(string actionName, Action action)
        {
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            try
            {
                stopWatch.Start();//Стартираме проследяването
                action();
                stopWatch.Stop();
                // Stopwatch ticks follow Stopwatch.Frequency per second and are not DateTime
                // ticks.
                stopWatch.PrintTicks(actionName);
            }
            catch (Exception e)//при грешка излизаме
            {
                if (e != null)
                    Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// The same as the named overload, but it prints the message without a name.
        /// </summary>
        public static void Run(Action action)
        {
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            try
            {
                stopWatch.Start();//Стартираме проследяването
                action();
                stopWatch.Stop();
                stopWatch.PrintTicks();
            }
            catch (Exception e)//при грешка излизаме
            {
                if (e != null)
                    Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Спира операцята за определено време 1000 == 1 сек
        /// </summary>
        /// <param name="miliseconds"></param>
        public static void Sleep(int miliseconds)
        {
            System.Threading.Thread.Sleep(miliseconds);
        }

        /// <summary>
        /// A null or empty name picks the unnamed message, so 12345 ticks print as "Метода е
        /// изпълнен за 12,345 ticks", with a culture-dependent separator.
        /// </summary>
        private static void PrintTicks(this System.Diagnostics.Stopwatch stopwatch, string actionName = null)
        {
            Console.WriteLine(string.IsNullOrEmpty(actionName) ?
                string.Format(PrintTicksMessage, actionName, stopwatch.ElapsedTicks) :
                string.Format(PrintTicksMessageWithName, actionName, stopwatch.ElapsedTicks));
        }
    }

    /// <summary>
    /// Класо служи за изключение породено при опит за правилно парсване
    /// на данни, когато се използва malformed данни.
    /// </summary>
    public class ParsingException : Exception
    {
        /// <summary>
        /// A public, writable static that holds the type name as a string.
        /// </summary>
        public static string Name = "ParsingException";

        public ParsingException() { }

        public ParsingException(string message)
            : base(message)
        {
        }

        public ParsingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The serialization constructor, which lets the exception be rebuilt by formatters that
        /// use SerializationInfo.
        /// </summary>
        protected ParsingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Класо служи за изключение породено по време на опит при копиране
    /// съдържание от clipboard и запис върху clipboard.
    /// </summary>
    public class ClipboardException : Exception
    {
        public static string Name = "ClipboardException";

        public ClipboardException() { }

        public ClipboardException(string message)
            : base(message)
        {
        }

        public ClipboardException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The serialization constructor, as in ParsingException.
        /// </summary>
        protected ClipboardException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Помощен клас за работа с коя да е твърда памет(флашка, твърд диск и др.)
    /// </summary>
    public class HardDiskHelper
    {
        /// <summary>
        /// Серийният номер на устройството според MachineIdentityService.
        /// </summary>
        public static string HardDiskId { get => MachineIdentityService.SerialNumber; }
    }

    public static class ListHelper
    {
        /// <summary>
        /// Добавя поредица от стойностти в колекция
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="values"></param>
        public static void Add<T>(this List<T> list, params T[] values)
        {
            // A null or empty values array adds nothing. A call with exactly one value binds to
            // List.Add itself, because instance methods take precedence over extension methods.
            if (values == null) return;
            if (values.Length == 0) return;

            foreach (var value in values)
            {
                list.Add(value);
            }
        }

        /// <summary>
        /// ToList evaluates the sort before Clear, so if the keys cannot be compared the exception
        /// leaves the collection untouched. OrderBy is stable, so equal keys keep their order.
        /// </summary>
        public static void SortObservableCollection<T>(this ObservableCollection<T> collection, Func<T, object> keySelector)
        {
            //Копириме списъкът
            List<T> list = collection.OrderBy(keySelector).ToList();

            //Изчистваме колекцията
            collection.Clear();

            //Записваме обратно сортиран
            foreach (T item in list)
            {
                // Subscribers see one Reset from Clear and then one Add notification per item.
                collection.Add(item);
            }
        }
    }
}
