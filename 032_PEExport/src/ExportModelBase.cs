/*
 * Common base for every export: a title and description, Save to a path, disposal, and Run, which
 * hands an already saved file to the shell to open.
 */
namespace PEExport
{
    using System;
    using System.Diagnostics;
    using System.IO;

    public abstract class ExportModelBase: IDisposable
    {
        public abstract string Title { get; }

        public abstract string Description { get; }

        public abstract void Save(string path);

        public void Run(string path)
        {
            if (File.Exists(path) == true)
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
        }
        
        public abstract void Dispose();
    }
}
