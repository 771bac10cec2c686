/*
 * Saves and loads detail drawings as indented UTF-8 XML using a single XmlSerializer for
 * DetailDocumentModel. Loading checks the root element name and the format version, then Normalize
 * repairs the model: it fills in null values, makes Ids unique, drops shapes with too few points,
 * and ensures exactly one paper view. It then maps every shape to an existing layer and turns
 * fragments with an invalid source into ordinary views. Undo snapshots go through the same byte
 * path as a string, so restoring a snapshot is also checked and repaired.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using PEActs;

namespace PEDetail
{
    /// <summary>XML формат на детайл (.detail.xml), отделен от модела и платното.</summary>
    public static class DetailSerializer
    {
        /// <summary>Името на кореновия елемент.</summary>
        public const string RootName = "DetailDocument";

        /// <summary>
        /// Built once and reused for every save and load, so the serializer's setup cost is paid
        /// only once.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(
            typeof(DetailDocumentModel));

        public static byte[] ToBytes(DetailDocumentModel document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            // Every save stamps format version 1 on the document passed in, which changes the
            // in-memory model too.
            document.FormatVersion = 1;
            using (var memory = new MemoryStream())
            {
                // UTF-8 with a byte order mark, two-space indentation and CRLF lines. Entitize
                // writes line breaks inside values as character references, so multi-line text
                // reads back exactly.
                var settings = new XmlWriterSettings
                {
                    Encoding = new UTF8Encoding(true),
                    Indent = true,
                    IndentChars = "  ",
                    NewLineChars = "\r\n",
                    NewLineHandling = NewLineHandling.Entitize
                };
                var namespaces = new XmlSerializerNamespaces();
                // An empty prefix mapped to an empty namespace keeps the xsi and xsd declarations
                // off the root element.
                namespaces.Add(string.Empty, string.Empty);
                using (var writer = XmlWriter.Create(memory, settings))
                {
                    Serializer.Serialize(writer, document, namespaces);
                }
                // ToArray is called after the writer is disposed, so all buffered output is
                // already in the stream.
                return memory.ToArray();
            }
        }

        public static DetailDocumentModel FromBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                throw new InvalidDataException("Файлът е празен.");
            }
            // Кореновият елемент се проверява преди десериализацията.
            string root = ReadRootName(bytes);
            // A file that is not XML gives a null root, so it is rejected with the same message as
            // XML with a different root.
            if (root != RootName)
            {
                throw new InvalidDataException("Файлът не е детайл на Project Estimator.");
            }

            DetailDocumentModel document;
            try
            {
                using (var memory = new MemoryStream(bytes))
                {
                    document = Serializer.Deserialize(memory) as DetailDocumentModel;
                }
            }
            catch (InvalidOperationException exception)
            {
                // XmlSerializer увива отказа си — показва се реалната причина.
                Exception inner = exception;
                // Follows InnerException to the deepest one, whose message names the actual parse
                // or conversion error. The original exception is kept as the inner exception.
                while (inner.InnerException != null)
                {
                    inner = inner.InnerException;
                }
                throw new InvalidDataException("Файлът е повреден: " + inner.Message, exception);
            }
            if (document == null)
            {
                throw new InvalidDataException("Файлът не е детайл на Project Estimator.");
            }
            // Version 1 is the only layout written. Anything newer is refused rather than loaded
            // with missing data.
            if (document.FormatVersion > 1)
            {
                throw new InvalidDataException("Файлът е създаден с по-нова версия на програмата. Обновете Project Estimator, за да го отворите.");
            }
            // Normalize runs on every load, so callers always get a repaired model.
            Normalize(document);
            return document;
        }

        /// <summary>Името на първия елемент или null при невалиден XML.</summary>
        private static string ReadRootName(byte[] bytes)
        {
            try
            {
                using (var memory = new MemoryStream(bytes))
                using (var reader = XmlReader.Create(memory))
                {
                    // Reads only up to the first element, so the rest of the file is not parsed
                    // here.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            return reader.LocalName;
                        }
                    }
                }
            }
            catch (XmlException)
            {
            }
            return null;
        }

        public static DetailDocumentModel Load(string path)
        {
            return FromBytes(File.ReadAllBytes(path));
        }

        public static void Save(DetailDocumentModel document, string path)
        {
            File.WriteAllBytes(path, ToBytes(document));
        }

        /// <summary>Моментна снимка за undo — UTF-8 низ.</summary>
        public static string ToSnapshot(DetailDocumentModel document)
        {
            // The byte order mark that ToBytes writes becomes the first character of the string,
            // and GetBytes in FromSnapshot encodes it back.
            return Encoding.UTF8.GetString(ToBytes(document));
        }

        public static DetailDocumentModel FromSnapshot(string snapshot)
        {
            // A snapshot passes the same root, version and Normalize checks as a file.
            return FromBytes(Encoding.UTF8.GetBytes(snapshot));
        }

        /// <summary>Попълва липсващите стойности и поправя невалидните данни след зареждане.</summary>
        public static void Normalize(DetailDocumentModel document)
        {
            // Null strings and lists are replaced first, so every step below can use them without
            // null checks.
            document.Title = document.Title ?? string.Empty;
            document.Sheet = document.Sheet ?? new DetailSheet();
            document.Legend = document.Legend ?? new DetailLegend();
            document.Layers = document.Layers ?? new List<DetailLayer>();
            document.Materials = document.Materials ?? new List<DetailMaterial>();
            document.Blocks = document.Blocks ?? new List<DetailBlock>();
            document.Views = document.Views ?? new List<DetailView>();

            DetailSheet sheet = document.Sheet;
            // A sheet whose width or height is not positive, NaN included, becomes A3 landscape,
            // 420 × 297.
            if (!(sheet.Width > 0) || !(sheet.Height > 0))
            {
                sheet.Format = "A3";
                sheet.Width = 420;
                sheet.Height = 297;
            }
            // A legend width of 20 or less, or NaN, is reset to 110.
            if (!(document.Legend.Width > 20))
            {
                document.Legend.Width = 110;
            }
            document.Legend.Title = document.Legend.Title ?? string.Empty;

            // Документ без слоеве получава стандартните.
            if (document.Layers.Count == 0)
            {
                document.Layers.AddRange(DetailRules.StandardLayers());
            }
            var layerIds = new HashSet<string>();
            foreach (var layer in document.Layers)
            {
                // The first holder of an Id keeps it. A later duplicate or empty Id gets a random
                // one, so shapes that used the duplicated Id resolve to the first holder.
                layer.Id = Unique(layerIds, layer.Id);
                layer.Name = string.IsNullOrEmpty(layer.Name) ? "Слой" : layer.Name;
            }

            var materialIds = new HashSet<string>();
            foreach (var material in document.Materials)
            {
                material.Id = Unique(materialIds, material.Id);
                material.Name = material.Name ?? string.Empty;
                material.Description = material.Description ?? string.Empty;
                material.Fill = material.Fill ?? string.Empty;
                material.PatternColor = material.PatternColor ?? string.Empty;
                // A missing outline colour becomes #111111, and a pattern scale that is not
                // positive becomes 1.
                material.Stroke = string.IsNullOrEmpty(material.Stroke) ? "#111111" : material.Stroke;
                if (!(material.PatternScale > 0))
                {
                    material.PatternScale = 1.0;
                }
                if (material.Number < 0)
                {
                    material.Number = 0;
                }
            }

            var blockIds = new HashSet<string>();
            foreach (var block in document.Blocks)
            {
                block.Id = Unique(blockIds, block.Id);
                block.Name = block.Name ?? string.Empty;
                block.Shapes = block.Shapes ?? new List<DetailShape>();
                Clean(block.Shapes);
            }

            var viewIds = new HashSet<string>();
            bool paperSeen = false;
            foreach (var view in document.Views)
            {
                view.Id = Unique(viewIds, view.Id);
                view.Name = view.Name ?? string.Empty;
                view.Source = view.Source ?? string.Empty;
                view.Label = view.Label ?? string.Empty;
                view.Shapes = view.Shapes ?? new List<DetailShape>();
                // Only the first view marked Paper stays a paper view. Later ones become ordinary
                // views.
                if (view.Paper && paperSeen)
                {
                    view.Paper = false;
                }
                paperSeen |= view.Paper;
                // The paper view is fixed at scale 1 at the sheet origin and can never be a
                // fragment.
                if (view.Paper)
                {
                    view.Scale = 1.0;
                    view.X = view.Y = 0;
                    view.Source = string.Empty;
                }
                if (!(view.Scale > 0))
                {
                    view.Scale = 1;
                }
                // A frame is kept only when both its width and height are positive. Otherwise all
                // four frame values are cleared together.
                if (view.Paper || !(view.FrameWidth > 0) || !(view.FrameHeight > 0))
                {
                    view.FrameWidth = view.FrameHeight = view.FrameX = view.FrameY = 0;
                }
                Clean(view.Shapes);
            }
            if (!paperSeen)
            {
                // A drawing without a paper view gets one at the front. Passing viewIds ensures
                // its Id does not clash with any view's Id.
                document.Views.Insert(0, DetailRules.NewPaperView(viewIds));
            }

            // Всяка статия се свързва със съществуващ слой.
            DetailRules.AssignLayers(document);

            // Фрагмент с липсващ или собствен източник става обикновен изглед.
            foreach (var view in document.Views)
            {
                if (!string.IsNullOrEmpty(view.Source)
                    && (document.FindView(view.Source) == null
                        || view.Source == view.Id || view.Clip.Count < 2))
                {
                    view.Source = string.Empty;
                }
            }
        }

        /// <summary>
        /// An empty or already-used Id is replaced by a random one. The Id that is kept is
        /// recorded, so later duplicates are caught.
        /// </summary>
        private static string Unique(HashSet<string> ids, string id)
        {
            if (string.IsNullOrEmpty(id) || ids.Contains(id))
            {
                id = DetailRules.NewId();
            }
            ids.Add(id);
            return id;
        }

        /// <summary>Премахва статиите без достатъчно точки и попълва липсващите им стойности.</summary>
        private static void Clean(List<DetailShape> shapes)
        {
            // Walks from the end, so RemoveAt does not shift items that have not been visited yet.
            for (int index = shapes.Count - 1; index >= 0; index--)
            {
                DetailShape shape = shapes[index];
                // Null shapes and shapes with fewer points than DetailGeometry.MinimumPoints
                // requires for their kind are dropped instead of repaired.
                if (shape == null || shape.Points.Count < DetailGeometry.MinimumPoints(shape.Kind))
                {
                    shapes.RemoveAt(index);
                    continue;
                }
                shape.Layer = shape.Layer ?? string.Empty;
                shape.Material = shape.Material ?? string.Empty;
                shape.Block = shape.Block ?? string.Empty;
                shape.Text = shape.Text ?? string.Empty;
                shape.Prefix = shape.Prefix ?? string.Empty;
                shape.Fill = shape.Fill ?? string.Empty;
                shape.Stroke = string.IsNullOrEmpty(shape.Stroke) ? "#111111" : shape.Stroke;
                // A size that is not positive, NaN included, becomes 2.5.
                if (!(shape.Size > 0))
                {
                    shape.Size = 2.5;
                }
                // Weight 0 is kept. Only a negative or NaN weight becomes 0.25.
                if (!(shape.Weight >= 0))
                {
                    shape.Weight = 0.25;
                }
                // A negative thickness keeps its size and loses its sign: -5 becomes 5.
                if (shape.Thickness < 0)
                {
                    shape.Thickness = -shape.Thickness;
                }
                // A factor within 1e-9 of zero becomes 1. A negative factor is kept as it is.
                if (Math.Abs(shape.Factor) < 1e-9)
                {
                    shape.Factor = 1.0;
                }
            }
        }
    }
}
