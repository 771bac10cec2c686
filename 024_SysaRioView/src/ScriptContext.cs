/*
 * Holds what a script needs from its current place: the key, the kind of place, a callback for the
 * current tables, one for a description and one that reveals an item in the estimate. Description
 * calls Describe and turns a missing callback, a null result or any exception into an empty
 * string, so reading it never throws.
 */
using System;
using System.ComponentModel;
using System.Timers;
using SysaRio;

namespace SysaRioView
{
    public sealed class ScriptContext
    {
        /// <summary>Ключът на мястото.</summary>
        public string Key { get; set; }

        /// <summary>Къде живее - секция на екрана или място в таблицата.</summary>
        public string Place { get; set; }

        /// <summary>Дава текущите таблици за скрипта.</summary>
        public Func<IScriptTables> Snapshot { get; set; }

        /// <summary>Дава описанието на текущото място.</summary>
        public Func<string> Describe { get; set; }

        /// <summary>Показва посочено от скрипта място в сметката.</summary>
        public Action<object, string> Reveal { get; set; }

        /// <summary>Описанието от <see cref="Describe"/>; празно, ако го няма или хвърли грешка.</summary>
        public string Description
        {
            get
            {
                if (Describe == null)
                {
                    return string.Empty;
                }
                try
                {
                    return Describe() ?? string.Empty;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }
    }
}
