/*
 * Builds the absolute path of the Content\DataBase folder under the application's base directory.
 */
using System;
using System.IO;

namespace EldaRia
{
    public static class DataBaseContent
    {
     
        public static string DataBaseContentPath
        {
            get
            {
                // Recomputed on every read; nothing checks that the folder exists.
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "DataBase");
            }
        }
    }
}
