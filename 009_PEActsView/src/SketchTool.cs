/*
 * Gives each sketch-canvas drawing tool an enum value numbered from zero in declaration order, so
 * Select (0) is the default of any unset SketchTool.
 */
namespace PEActsView
{
    /// <summary>
    /// Available drawing tools in the sketch canvas
    /// </summary>
    public enum SketchTool
    {
        Select,         // Selection tool
        Line,           // Draw line
        Polyline,       // Draw polyline (multiple segments)
        Polygon,        // Draw polygon (closed shape)
        Rectangle,      // Draw rectangle
        Circle,         // Draw circle
        Ellipse,        // Draw ellipse
        Arc,            // Draw arc
        Text,           // Add text
        Dimension,      // Add dimension
        Level,          // Add level marker
        Leader,         // Add leader line
        /// <summary>
        /// Point is 12, the last implicit value; inserting a member above it renumbers every later
        /// tool.
        /// </summary>
        Point           // Add point marker
    }
}
