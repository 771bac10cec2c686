/*
 * Computes section properties from nominal dimensions in millimetres. Each method works out an
 * area in mm² and a perimeter in mm. It then returns a SteelSection with area in cm² (÷100), mass
 * in kg/m from that area at SteelCatalog.ReferenceDensity, surface in m²/m (÷1000) and the text of
 * the formula used. Plate is the exception: it gives kg/m² and a surface factor.
 */
using System;

namespace EldaDor
{
    /// <summary>
    /// Section formulas for EN 10210-2 (hot-finished SHS/RHS/CHS), EN 10219-2 (cold-formed
    /// SHS/RHS/CHS), EN 10058 (flat), EN 10059 (square), EN 10060 (round), angles and plates:
    /// area [cm²], mass [kg/m] at the reference steel density and surface [m²/m].
    /// </summary>
    public static class SteelFormulas
    {
        /// <summary>m = A[cm²] × ρ / 10000, kg/m.</summary>
        public static double MassFromArea(double areaCm2, double density)
        {
            return areaCm2 * density / 10000.0;
        }

        /// <summary>EN 10219-2 external/internal corner radii of a cold-formed SHS/RHS.</summary>
        public static void ColdFormedRadii(double t, out double outer, out double inner)
        {
            // t = 5 gives 10/5, t = 8 gives 20/12 and t = 12 gives 36/24; the bounds 6 and 10
            // belong to the lower band.
            if (t <= 6) { outer = 2 * t; inner = t; }
            else if (t <= 10) { outer = 2.5 * t; inner = 1.5 * t; }
            else { outer = 3 * t; inner = 2 * t; }
        }

        /// <summary>EN 10210-2 external/internal corner radii of a hot-finished SHS/RHS.</summary>
        public static void HotFinishedRadii(double t, out double outer, out double inner)
        {
            outer = 1.5 * t;
            inner = t;
        }

        public static SteelSection RectangularHollow(double height, double width, double t, bool hotFinished)
        {
            double outer, inner;
            if (hotFinished) HotFinishedRadii(t, out outer, out inner);
            else ColdFormedRadii(t, out outer, out inner);
            double r2 = outer * outer, r1 = inner * inner;
            // Worked example, cold-formed 100 × 100 × 5: ro = 10 and ri = 5, so A = 2·5·190 − (4 −
            // π)·75 ≈ 1835.6 mm², which is 18.36 cm² and about 14.41 kg/m.
            double area = 2 * t * (width + height - 2 * t) - (4 - Math.PI) * (r2 - r1);
            // Straight sides, minus the square corners, plus the rounded ones: for the same tube
            // 400 − 80 + 62.8 ≈ 382.8 mm, which is 0.383 m²/m.
            double surface = 2 * (height + width) - 8 * outer + 2 * Math.PI * outer;
            return new SteelSection
            {
                Kind = SteelItemKind.Section,
                Area = area / 100.0,
                Mass = MassFromArea(area / 100.0, SteelCatalog.ReferenceDensity),
                Surface = surface / 1000.0,
                Thickness = t,
                Formula = hotFinished
                    ? "EN 10210-2: A = 2t(B+H−2t) − (4−π)(ro²−ri²), ro = 1,5t, ri = t; AL = 2(H+B) − 8ro + 2π·ro"
                    : "EN 10219-2: A = 2t(B+H−2t) − (4−π)(ro²−ri²), ro/ri = 2t/t (t≤6), 2,5t/1,5t (t≤10), 3t/2t; AL = 2(H+B) − 8ro + 2π·ro",
            };
        }

        public static SteelSection CircularHollow(double diameter, double t, bool hotFinished)
        {
            // Wall area at the mean diameter: D = 114.3 and t = 4 give π·4·110.3 ≈ 1386 mm², which
            // is 13.86 cm² and about 10.88 kg/m; hotFinished only changes the formula text.
            double area = Math.PI * t * (diameter - t);
            return new SteelSection
            {
                Kind = SteelItemKind.Section,
                Area = area / 100.0,
                Mass = MassFromArea(area / 100.0, SteelCatalog.ReferenceDensity),
                Surface = Math.PI * diameter / 1000.0,
                Thickness = t,
                Formula = (hotFinished ? "EN 10210-2" : "EN 10219-2") + ": A = π·t(D − t); AL = π·D",
            };
        }

        public static SteelSection Flat(double width, double t)
        {
            // The surface counts both faces and both edges.
            double area = width * t;
            return new SteelSection
            {
                Kind = SteelItemKind.Section,
                Area = area / 100.0,
                Mass = MassFromArea(area / 100.0, SteelCatalog.ReferenceDensity),
                Surface = 2 * (width + t) / 1000.0,
                Thickness = t,
                Formula = "EN 10058: A = b·t; AL = 2(b + t)",
            };
        }

        public static SteelSection SquareBar(double side)
        {
            // Solid bars leave Thickness unset.
            double area = side * side;
            return new SteelSection
            {
                Kind = SteelItemKind.Section,
                Area = area / 100.0,
                Mass = MassFromArea(area / 100.0, SteelCatalog.ReferenceDensity),
                Surface = 4 * side / 1000.0,
                Formula = "EN 10059: A = a²; AL = 4a",
            };
        }

        public static SteelSection RoundBar(double diameter)
        {
            double area = Math.PI * diameter * diameter / 4;
            return new SteelSection
            {
                Kind = SteelItemKind.Section,
                Area = area / 100.0,
                Mass = MassFromArea(area / 100.0, SteelCatalog.ReferenceDensity),
                Surface = Math.PI * diameter / 1000.0,
                Formula = "EN 10060: A = π·d²/4; AL = π·d",
            };
        }

        /// <summary>
        /// Example 50 × 50 × 5: A = 5·95 = 475 mm², which is 4.75 cm² and about 3.73 kg/m; the
        /// surface counts both faces of both legs, 0.2 m²/m.
        /// </summary>
        public static SteelSection Angle(double legA, double legB, double t)
        {
            // angle without the root and toe radii: A = t(a + b − t)
            double area = t * (legA + legB - t);
            return new SteelSection
            {
                Kind = SteelItemKind.Section,
                Area = area / 100.0,
                Mass = MassFromArea(area / 100.0, SteelCatalog.ReferenceDensity),
                Surface = 2 * (legA + legB) / 1000.0,
                Thickness = t,
                Formula = "ъгъл без радиусите: A = t(a + b − t); AL = 2(a + b)",
            };
        }

        /// <summary>
        /// Area is left unset; Mass is per square metre (t = 10 gives 78.5 kg/m²), and Surface 2.0
        /// is the painted area per square metre of plate, one for each face.
        /// </summary>
        public static SteelSection Plate(double t)
        {
            return new SteelSection
            {
                Kind = SteelItemKind.Plate,
                Mass = t * SteelCatalog.ReferenceDensity / 1000.0, // kg per m2
                Surface = 2.0,
                Thickness = t,
                Formula = "лист: m = t·ρ/1000 kg/m²; повърхност = 2 × площта",
            };
        }

        /// <summary>
        /// Surface per metre of a thin-walled section from its mass per metre:
        /// 2·m / (t·ρ/1000); NaN when the thickness is not positive.
        /// </summary>
        public static double ThinWalledSurface(double massPerMeter, double t)
        {
            // The negated test also sends a NaN thickness to NaN.
            if (!(t > 0)) return double.NaN;
            // Mass divided by the wall's kg per m² gives the developed width in metres, doubled
            // for both faces: 14.41 kg/m at t = 5 gives 2·14.41 / 39.25 ≈ 0.734 m²/m.
            return 2 * massPerMeter / (t * SteelCatalog.ReferenceDensity / 1000.0);
        }
    }
}
