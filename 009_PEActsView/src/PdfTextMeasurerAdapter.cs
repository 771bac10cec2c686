/*
 * Wraps a PdfTextMeasurer built from a regular and a bold PdfFont and forwards width and ascent
 * queries to it. This way, on-screen text placement uses the same metrics as the PDF output.
 */
namespace PEActsView
{
    using PECore.Pdf;
    using PEActs;

    /// <summary>Измерва текста на акта със същите шрифтове, които се ползват при PDF изхода.</summary>
    public sealed class PdfTextMeasurerAdapter : IActTextMeasurer
    {
        private readonly PdfTextMeasurer _inner;
        public PdfTextMeasurerAdapter(PdfFont regular, PdfFont bold) { _inner = new PdfTextMeasurer(regular, bold); }
        public PdfFont Regular { get { return _inner.Regular; } }
        public PdfFont Bold { get { return _inner.Bold; } }
        public double Measure(string text, double size, bool bold) { return _inner.Measure(text, size, bold); }
        /// <summary>
        /// ActPagesPresenter uses this value to place each text run's baseline.
        /// </summary>
        public double Ascent(double size, bool bold) { return _inner.Ascent(size, bold); }
    }
}
