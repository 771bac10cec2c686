/*
 * Copies models and text through the Windows clipboard. A model travels as its XmlSerializer text
 * under a clipboard format named after its type, so only a reader asking for the same type finds
 * it, and every GetData returns a new, independent copy.
 */
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace PECore
{
    /// <summary>
    /// Работа с клипборда.
    /// </summary>
    public static class ClipboardServices
    {
        private static string FormatOf<T>()
        {
            return "ProjectEstimator." + typeof(T).FullName;
        }

        public static void SetData<T>(T data)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, data);
                Clipboard.SetData(FormatOf<T>(), writer.ToString());
            }
        }

        /// <summary>Копие на модела от клипборда или default, ако там няма такъв.</summary>
        public static T GetData<T>()
        {
            string text = Clipboard.GetData(FormatOf<T>()) as string;
            if (string.IsNullOrEmpty(text)) return default(T);
            return XMLSerializingService.DeSerializeSource<T>(text);
        }

        public static bool ContainsData<T>()
        {
            return Clipboard.ContainsData(FormatOf<T>());
        }

        public static void SetText(string text)
        {
            Clipboard.SetText(text ?? string.Empty);
        }

        /// <summary>Текстът в клипборда или null, ако няма текст.</summary>
        public static string GetText()
        {
            return Clipboard.ContainsText() ? Clipboard.GetText() : null;
        }
    }
}
