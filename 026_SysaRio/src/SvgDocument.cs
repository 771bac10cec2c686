/*
 * Parses a small subset of SVG text into a tree of SvgNode elements and works out the drawing's
 * size and view box. SvgImage.Parse checks the root, reads supported elements recursively under an
 * element cap, and merges inline style declarations into attributes. It then derives Width, Height
 * and the view box from the root's width, height and viewBox. SvgValues turns attribute text into
 * single numbers, number lists and a 2D affine transform held as a six-value array [a, b, c, d, e,
 * f].
 */
namespace SysaRio
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Linq;

    public sealed class SvgNode
    {
        public SvgNode(string name)
        {
            Name = name;
            // Attribute names are compared ordinally, so case matters.
            Attributes = new Dictionary<string, string>(StringComparer.Ordinal);
            Children = new List<SvgNode>();
            Text = string.Empty;
        }

        public string Name { get; private set; }
        public Dictionary<string, string> Attributes { get; private set; }
        public List<SvgNode> Children { get; private set; }
        public string Text { get; set; }

        public string Get(string name)
        {
            string value;
            // Returns null when the attribute is absent.
            return Attributes.TryGetValue(name, out value) ? value : null;
        }

        public double Number(string name, double fallback)
        {
            // Returns fallback when the attribute is missing or holds no readable number.
            return SvgValues.Number(Get(name), fallback);
        }
    }

    public sealed class SvgImage
    {
        /// <summary>
        /// The count includes the root and every supported element read; the first element past the
        /// limit throws.
        /// </summary>
        public const int MaxElements = 20000;

        /// <summary>
        /// A private constructor, so instances come only from Parse.
        /// </summary>
        SvgImage()
        {
        }

        public double Width { get; private set; }
        public double Height { get; private set; }
        public double ViewX { get; private set; }
        public double ViewY { get; private set; }
        public double ViewWidth { get; private set; }
        public double ViewHeight { get; private set; }
        public SvgNode Root { get; private set; }
        public string Source { get; private set; }
        public int ElementCount { get; private set; }

        /// <summary>
        /// Children with other names are skipped together with their whole subtree. Names are
        /// compared by local name, so a namespace prefix does not matter.
        /// </summary>
        public static readonly HashSet<string> SupportedElements = new HashSet<string>(StringComparer.Ordinal)
        {
            "svg", "g", "rect", "circle", "ellipse", "line", "polyline", "polygon", "path", "text"
        };

        public static SvgImage Parse(string text)
        {
            // Every failure surfaces as a FormatException with a Bulgarian message, including XML
            // syntax errors, which are wrapped.
            if (string.IsNullOrWhiteSpace(text)) throw new FormatException("текстът е празен");
            XElement source;
            try { source = XElement.Parse(text.Trim(), LoadOptions.None); }
            catch (XmlException exception) { throw new FormatException("не е валиден XML (" + exception.Message + ")"); }
            if (source.Name.LocalName != "svg")
                throw new FormatException("трябва да започва с <svg>, а започва с <" + source.Name.LocalName + ">");

            SvgImage image = new SvgImage { Source = text.Trim() };
            int count = 0;
            image.Root = Read(source, ref count);
            image.ElementCount = count;

            IList<double> viewBox = SvgValues.Numbers(image.Root.Get("viewBox"));
            double width = SvgValues.Length(image.Root.Get("width"));
            double height = SvgValues.Length(image.Root.Get("height"));
            // A viewBox wins when it has four numbers with positive width and height. Otherwise a
            // positive width and height become a view at origin 0,0. With neither, parsing fails.
            if (viewBox.Count == 4 && viewBox[2] > 0 && viewBox[3] > 0)
            {
                image.ViewX = viewBox[0]; image.ViewY = viewBox[1];
                image.ViewWidth = viewBox[2]; image.ViewHeight = viewBox[3];
            }
            else if (width > 0 && height > 0)
            {
                image.ViewWidth = width; image.ViewHeight = height;
            }
            else throw new FormatException("<svg> иска width и height или viewBox „0 0 ширина височина“");

            // A missing size is scaled from the other through the view's aspect ratio. For
            // example, viewBox "0 0 200 100" with width 50 gives height 50 × 100 / 200 = 25.
            if (width <= 0 && height > 0)
                width = height * image.ViewWidth / image.ViewHeight;
            else if (height <= 0 && width > 0)
                height = width * image.ViewHeight / image.ViewWidth;

            // When both sizes are missing or given as percentages, the view size is used.
            image.Width = width > 0 ? width : image.ViewWidth;
            image.Height = height > 0 ? height : image.ViewHeight;
            return image;
        }

        static SvgNode Read(XElement element, ref int count)
        {
            // Counting before reading makes the cap include this element.
            if (++count > MaxElements)
                throw new FormatException("повече от " + MaxElements.ToString("N0", CultureInfo.GetCultureInfo("bg-BG")) + " елемента");
            SvgNode node = new SvgNode(element.Name.LocalName);
            // Only local names are kept, so prefixed attributes lose their namespace, and two
            // attributes with the same local name overwrite each other.
            foreach (XAttribute attribute in element.Attributes())
                if (attribute.Name.LocalName != "style")
                    node.Attributes[attribute.Name.LocalName] = attribute.Value.Trim();
            string style = (string)element.Attribute("style");
            // Style declarations are applied after the attributes, so they override a same-named
            // attribute. Pieces without a colon, or starting with one, are ignored.
            if (!string.IsNullOrEmpty(style))
                foreach (string part in style.Split(';'))
                {
                    int colon = part.IndexOf(':');
                    if (colon > 0) node.Attributes[part.Substring(0, colon).Trim()] = part.Substring(colon + 1).Trim();
                }
            if (node.Name == "text")
            {
                // All descendant text is joined, whitespace runs collapse to single spaces, and
                // the result is trimmed. Child elements of text are not kept and do not count
                // toward the cap.
                node.Text = Regex.Replace(string.Concat(element.DescendantNodes().OfType<XText>().Select(x => x.Value)), @"\s+", " ")
                    .Trim();
                return node;
            }
            foreach (XElement child in element.Elements())
                if (SupportedElements.Contains(child.Name.LocalName))
                    node.Children.Add(Read(child, ref count));
            return node;
        }
    }

    public static class SvgValues
    {
        /// <summary>
        /// Matches one signed decimal with an optional fraction and exponent, such as "-1.5e3" or
        /// ".5".
        /// </summary>
        static readonly Regex NumberPattern = new Regex(@"[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?",
            RegexOptions.Compiled);
        static readonly Regex TransformPattern = new Regex(@"(matrix|translate|scale|rotate|skewX|skewY)\s*\(([^)]*)\)",
            RegexOptions.Compiled);

        public static double Number(string text, double fallback)
        {
            if (string.IsNullOrWhiteSpace(text)) return fallback;
            // Commas become dots, and the first number found anywhere is used. So "12px" gives 12,
            // "1,5" gives 1.5, and text without digits gives fallback.
            string value = text.Trim().Replace(',', '.');
            Match match = NumberPattern.Match(value);
            double result;
            return match.Success && double.TryParse(match.Value, NumberStyles.Float,
                CultureInfo.InvariantCulture, out result) ? result : fallback;
        }

        public static double Length(string text)
        {
            // Blank or percentage values return 0, which Parse treats as absent.
            return string.IsNullOrWhiteSpace(text) || text.Trim().EndsWith("%", StringComparison.Ordinal)
                ? 0 : Number(text, 0);
        }

        /// <summary>
        /// Commas are not converted here because they separate items, so "0,0,100,50" yields four
        /// numbers.
        /// </summary>
        public static IList<double> Numbers(string text)
        {
            var result = new List<double>();
            if (string.IsNullOrWhiteSpace(text)) return result;
            foreach (Match match in NumberPattern.Matches(text))
            {
                double value;
                if (double.TryParse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    result.Add(value);
            }
            return result;
        }

        public static double[] Transform(string text)
        {
            // Starts from the identity and right-multiplies each function in order of appearance.
            // The leftmost function therefore acts last on points, and a function with too few
            // values, or a matrix without exactly six, is skipped.
            double[] result = new[] { 1.0, 0, 0, 1, 0, 0 };
            if (string.IsNullOrWhiteSpace(text)) return result;
            foreach (Match match in TransformPattern.Matches(text))
            {
                IList<double> values = Numbers(match.Groups[2].Value);
                double[] matrix = null;
                switch (match.Groups[1].Value)
                {
                    case "matrix":
                        if (values.Count == 6) matrix = values.ToArray(); break;
                    case "translate":
                        if (values.Count >= 1) matrix = new[] { 1.0, 0, 0, 1, values[0], values.Count > 1 ? values[1] : 0 }; break;
                    case "scale":
                        // A single value scales both axes equally.
                        if (values.Count >= 1) matrix = new[] { values[0], 0, 0, values.Count > 1 ? values[1] : values[0], 0, 0 }; break;
                    case "rotate":
                        if (values.Count >= 1)
                        {
                            // Angles are in degrees.
                            double angle = values[0] * Math.PI / 180.0;
                            double cos = Math.Cos(angle), sin = Math.Sin(angle);
                            matrix = new[] { cos, sin, -sin, cos, 0, 0 };
                            // With a centre, the rotation becomes translate(cx, cy) · rotate ·
                            // translate(−cx, −cy), so it turns about that point. With exactly two
                            // values, the second one is ignored and rotation is about the origin.
                            if (values.Count >= 3)
                                matrix = Multiply(Multiply(new[] { 1.0, 0, 0, 1, values[1], values[2] }, matrix),
                                    new[] { 1.0, 0, 0, 1, -values[1], -values[2] });
                        }
                        break;
                    case "skewX":
                        if (values.Count >= 1) matrix = new[] { 1.0, 0, Math.Tan((values[0] * Math.PI) / 180), 1, 0, 0 };
                        break;
                    // The pattern admits only six names, so this branch handles skewY.
                    default:
                        if (values.Count >= 1) matrix = new[] { 1.0, Math.Tan((values[0] * Math.PI) / 180), 0, 1, 0, 0 };
                        break;
                }
                if (matrix != null) result = Multiply(result, matrix);
            }
            return result;
        }

        public static double[] Multiply(double[] left, double[] right)
        {
            // Computes left × right for x' = a·x + c·y + e and y' = b·x + d·y + f, so right acts
            // first. For example, translate(10, 0) × scale(2) = [2, 0, 0, 2, 10, 0], which maps
            // (1, 0) to (12, 0).
            return new[]
            {
                left[0] * right[0] + left[2] * right[1], left[1] * right[0] + left[3] * right[1],
                left[0] * right[2] + left[2] * right[3], left[1] * right[2] + left[3] * right[3],
                left[0] * right[4] + left[2] * right[5] + left[4], left[1] * right[4] + left[3] * right[5] + left[5]
            };
        }
    }
}
