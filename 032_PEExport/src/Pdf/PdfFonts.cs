/*
 * Supplies the two PDF fonts lazily: each property loads its font on the first read and returns
 * the cached instance on later reads. Load tries the theme font resource first and only then the
 * system Fonts folder, so a run without the theme resources still gets a font.
 */
using System;
using System.IO;
using PECore.Pdf;

namespace PEExport.Pdf
{
    /// <summary>
    /// Шрифтовите семейства, които PEExport използва в PDF експорта.
    /// </summary>
    /// <remarks>
    /// Първо се търси шрифтът Onest от PETheme ресурсите на application-а, а
    /// когато той не е наличен, PDF-ът пада на Arial семейството от Windows Fonts.
    /// </remarks>
    public static class PdfFonts
    {
        private static PdfFont _regular;
        private static PdfFont _bold;

        /// <summary>Regular шрифт.</summary>
        public static PdfFont Regular => _regular ?? (_regular = Load("Onest-Regular.ttf", "Onest-Regular", "arial.ttf", "Arial"));

        /// <summary>Bold шрифт.</summary>
        public static PdfFont Bold => _bold ?? (_bold = Load("Onest-Bold.ttf", "Onest-Bold", "arialbd.ttf", "Arial-Bold"));

        /// <summary>
        /// themeFile and name describe the preferred font. windowsFile and windowsName are used
        /// only when the resource is absent or reading it throws.
        /// </summary>
        private static PdfFont Load(string themeFile, string name, string windowsFile, string windowsName)
        {
            try
            {
                var res = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/PETheme;component/Fonts/" + themeFile));
                if (res != null)
                {
                    // The resource stream is closed as soon as FromStream returns.
                    using (var stream = res.Stream)
                    {
                        return PdfFont.FromStream(stream, name);
                    }
                }
            }
            catch (Exception)
            {
                // ресурсите на приложението не са достъпни — падане към Windows шрифтовете
            }

            // This last step sits outside the try, so a failure to open the system font file
            // reaches the caller.
            return PdfFont.FromFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), windowsFile), windowsName);
        }

        /// <summary>Цвят от RGB байтове.</summary>
        public static PdfColor Color(byte r, byte g, byte b) => new PdfColor(r, g, b);
    }
}
