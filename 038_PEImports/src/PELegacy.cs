/*
 * Extension methods that parse a single analysis string or a single row line in this document
 * format, outside a full document.
 */
using PEImports;
using PEModel;

namespace PEImports
{

    /// <summary>
    /// Helper for migrating documents from the old project estimator
    /// </summary>
    public static class PELegacy
    {
        public static AnalysisModel DeserializeAnalisysFromOldProjectEstimator(this string value)
        {
            AnalysisModel vr = new AnalysisModel();
            PEAnalysisDeserializer deserializer = new PEAnalysisDeserializer();
            // Every "[anpe]" occurrence is removed before parsing. The remaining text must still
            // contain '@' for AnDeserialize.
            return deserializer.AnDeserialize(value.Replace("[anpe]", ""));
        }

        public static RowBase DeserializeRowFromOldProjectEstimator(this string value)
        {
            PERowDeserializer rowDeserializer = new PERowDeserializer();
            return rowDeserializer.FileRowDeserialize(value);
        }
    }
}
