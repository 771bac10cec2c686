/*
 * Decides whether the steel, rebar and timber schedules are shown by combining each document-level
 * visibility setting with whether the document's markups contain matching content. Always shows a
 * schedule unconditionally, Auto shows it only when content is found, and any other value hides
 * it. A null document gives false from every check.
 */
using System;
using System.Linq;

namespace EldaDor
{
    public static class Specifications
    {
        public static bool HasRebar(QuantitiesDocumentModel document)
        {
            return document?.Markups.Any(x => x.Type == MarkupType.Text) == true;
        }

        public static bool HasTimber(QuantitiesDocumentModel document)
        {
            // Timber counts when a timber markup has a length, polyline, series or polygon-area
            // type, or when TimberSchedule.FindSuspects reports any candidate; the suspects scan
            // runs only when the first test finds nothing.
            return document != null
                && (document.Markups.Any(x => x.Material == MarkupMaterial.Timber && IsTimberType(x.Type))
                || TimberSchedule.FindSuspects(document).Count > 0);
        }

        public static bool HasSteel(QuantitiesDocumentModel document)
        {
            return document?.Markups.Any(SteelTakeoff.IsSteel) == true;
        }

        public static bool IsSteelVisible(QuantitiesDocumentModel document)
        {
            return document != null
                && Resolve(document.SteelSpecification, HasSteel(document));
        }

        public static bool IsRebarVisible(QuantitiesDocumentModel document)
        {
            return document != null
                && Resolve(document.RebarSpecification, HasRebar(document));
        }

        public static bool IsTimberVisible(QuantitiesDocumentModel document)
        {
            return document != null
                && Resolve(document.TimberSpecification, HasTimber(document));
        }

        /// <summary>
        /// Same rule as Resolve, but content is measured by a sheet's row count: Always includes
        /// even an empty sheet, while Auto with 0 rows gives false.
        /// </summary>
        public static bool IncludeSheet(SpecificationVisibility visibility, int rowCount)
        {
            return visibility == SpecificationVisibility.Always
                || visibility == SpecificationVisibility.Auto && rowCount > 0;
        }

        /// <summary>
        /// Any visibility other than Always or Auto resolves to hidden, whatever hasContent says.
        /// </summary>
        private static bool Resolve(SpecificationVisibility visibility, bool hasContent)
        {
            return visibility == SpecificationVisibility.Always
                || visibility == SpecificationVisibility.Auto && hasContent;
        }

        private static bool IsTimberType(MarkupType type)
        {
            return type == MarkupType.Series || type == MarkupType.Length
                || type == MarkupType.Polyline || type == MarkupType.PolygonArea;
        }
    }
}
