using EldaDor;


using System.Collections.Generic;



namespace EldaDorView
{
    /// <summary>Host dialogs and clipboard services required by the quantitative UI.</summary>
    public interface IQuantitiesDialogs
    {
        /// <summary>Returns the real distance for the measured calibration line.</summary>
        double? AskCalibrationDistance(double suggestedMeters, double measuredPoints);
        /// <summary>Asks for a manual page name.</summary>
        string AskPageName(string currentName);
        /// <summary>Edits slope percent, real slope length and line angle.</summary>
        MarkupSlopeModel AskSlope(SlopeKind kind, MarkupSlopeModel current);
        /// <summary>Edits the visible text content of a text markup.</summary>
        string AskMarkupText(string current);
        /// <summary>Parses one or more manual/script bar declarations and the active shape.</summary>
        RebarEditResult AskRebar(string text, IList<RebarShapeModel> shapes);
        /// <summary>Creates or edits a user-defined tree column.</summary>
        CustomColumnModel AskCustomColumn(CustomColumnKind kind, IList<CustomColumnModel> existing);
        /// <summary>Selects a steel profile. Returns an empty string to clear it.</summary>
        string AskSteelProfile(SteelCatalog catalog, string current, int selectedCount);
        /// <summary>Imports PDF pages at the host level. Returns newly opened file paths.</summary>
        IList<string> AskPdfFiles();
        /// <summary>Gets an export path. Returns null when cancelled.</summary>
        string AskExportPath(string title, string filter, string extension,
            string suggestedName);
        /// <summary>Optionally opens an exported file in its desktop application.</summary>
        void OpenExportedFile(string path);
        /// <summary>Gets an existing file path. Returns null when cancelled.</summary>
        string AskOpenPath(string title, string filter);
        /// <summary>Asks a Yes/No question and returns true only for an affirmative answer.</summary>
        bool Confirm(string message, string header);
        /// <summary>Shows a blocking informational message.</summary>
        void Alert(string message, string header);
    }
}
