using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PECore
{
    /// <summary>
    /// XML serializing service
    /// </summary>
    public static class XMLSerializingService
    {
        /// <summary>
        ///  A generic method to serialize an object.
        ///  The object and the file name are the input parameters
        /// </summary>
        /// <param name="serializableObject">The serializable object</param>
        /// <param name="fileName">File name for serialization</param>
        /// <typeparam name="T"></typeparam>
        public static void SerializeObject<T>(T serializableObject, string fileName)
        {
            if (serializableObject == null) { return; }

            var doc = new XmlDocument();
            var serializer = new XmlSerializer(serializableObject.GetType());

            // Serialized into memory first, so the file is written in one step.
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, serializableObject);
                stream.Position = 0;
                doc.Load(stream);
                doc.Save(fileName);
                stream.Close();
            }
        }

        /// <summary>
        /// A generic method to DeSerialize an XML file into a .NET object.
        ///  The XML file and the type of the resultant object are the inputs to this method 
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="onFail">Invoked in place of returning default(T) when the file
        /// cannot be read.</param>
        /// <typeparam name="T"></typeparam>
        public static T DeSerializeObject<T>(string fileName, bool condition = true, Func<T> onFail = null)
        {
            var obj = default(T);
            if (!condition) return obj;
            if (string.IsNullOrEmpty(fileName)) { return obj; }
            try
            {
                var xmlDoc = new XmlDocument { XmlResolver = null };
                xmlDoc.Load(fileName);
                using (StringReader reader = new StringReader(xmlDoc.OuterXml))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    using (XmlReader xreader = new XmlTextReader(reader) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null })
                    {
                        obj = (T)serializer.Deserialize(xreader);
                        xreader.Close();
                    }
                    reader.Close();
                }
            }
            catch (Exception e)
            {
                // The failure is logged with the size of the file on disk.
                long length = -1;
                try { length = new FileInfo(fileName).Length; } catch { }
                ErrorTrace.Info(string.Format("Четене: неуспех - {0} ({1:n0} байта): {2}", fileName, length, e.Message));

                if (onFail != null) return onFail();
            }
            return obj;
        }

        /// <summary>
        /// A generic method to DeSerialize an XML source into a .NET object.
        ///  The XML source and the type of the resultant object are the inputs to this method 
        /// </summary>
        /// <param name="content"></param>
        /// <typeparam name="T"></typeparam>
        public static T DeSerializeSource<T>(string content)
        {
            if (string.IsNullOrEmpty(content)) throw new ArgumentNullException(content);

            var obj = default(T);
            using (StringReader reader = new StringReader(content))
            {
                var serializer = new XmlSerializer(typeof(T));
                using (XmlReader xreader = new XmlTextReader(reader) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null })
                {
                    obj = (T)serializer.Deserialize(xreader);
                    xreader.Close();
                }
                reader.Close();
            }
            return obj;
        }

        /// <summary>
        /// Method to convert a custom Object to XML string
        /// </summary>
        /// <param name="serializableObject">Object</param>
        /// <returns>XML string</returns>
        public static string SerializeToSource<T>(T serializableObject)
        {
            if (serializableObject == null) { return string.Empty; }
            var serializer = new XmlSerializer(serializableObject.GetType());
            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, serializableObject);
                return textWriter.ToString();
            }
        }
    }
}
