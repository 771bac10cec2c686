/*
 * Converts a SchedulingModel to and from the bytes of a standalone schedule file, wrapped in a
 * ScheduleDocumentModel root element. On load the schedule is marked standalone and every activity
 * is detached from any estimate.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PEModel
{
	/// <summary>
	/// Reads and writes the standalone schedule document (own file type,
	/// own root element).
	/// </summary>
	public static class ScheduleDocumentSerializer
	{
		/// <summary>
		/// Built once and reused for both reading and writing.
		/// </summary>
		private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ScheduleDocumentModel));

		public static byte[] ToBytes(SchedulingModel scheduling)
		{
			ScheduleDocumentModel document = new ScheduleDocumentModel { Scheduling = scheduling };

			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
			// The empty prefix mapping keeps the default xsi and xsd namespace declarations off
			// the root element.
			namespaces.Add(string.Empty, string.Empty);

			// UTF-8 with a byte order mark, indented.
			XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(true), Indent = true };

			using (MemoryStream stream = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(stream, settings))
				{
					Serializer.Serialize(writer, document, namespaces);
				}

				// Read after the writer's using block, so everything it buffered has been flushed
				// into the stream.
				return stream.ToArray();
			}
		}

		public static SchedulingModel FromBytes(byte[] bytes)
		{
			ScheduleDocumentModel document;

			XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

			using (MemoryStream stream = new MemoryStream(bytes))
			using (XmlReader reader = XmlReader.Create(stream, readerSettings))
			{
				document = Serializer.Deserialize(reader) as ScheduleDocumentModel;
			}

			// Malformed XML already throws from Deserialize; a readable file without a schedule
			// throws InvalidDataException here.
			if (document == null || document.Scheduling == null) throw new InvalidDataException("Файлът не съдържа график.");

			SchedulingModel scheduling = document.Scheduling;
			scheduling.IsStandalone = true;

			foreach (ScheduleActivityModel activity in scheduling.Activities)
			{
				SchedulingFactory.DetachFromEstimate(activity, null);
			}

			return scheduling;
		}

		public static SchedulingModel Load(string path)
		{
			return FromBytes(File.ReadAllBytes(path));
		}
	}
}
