/*
 * Round-trips a TestRow through XMLSerializingService and a string through EncryptionHelper. When
 * a file can't be deserialized, DeSerializeObject calls the onFail factory and returns its object
 * instead.
 */
using System;
using System.IO;
using PECore;
using Xunit;

namespace ProjectEstimator.Tests.PECore
{
    public class SerializationTests
    {
        [Fact]
        public void XmlFileRoundTripAndUnreadableFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                // The nullable Quantity and the text Code survive the XML round trip with their
                // values.
                XMLSerializingService.SerializeObject(new TestRow { Code = "1.1", Quantity = 2.5, UnitPrice = 10 }, path);
                TestRow read = XMLSerializingService.DeSerializeObject<TestRow>(path);
                Assert.Equal("1.1", read.Code);
                Assert.Equal(2.5, read.Quantity);
                Assert.Equal(10, read.UnitPrice);

                File.WriteAllText(path, "<TestRow><Code>");
                // The file is cut off inside an element, so reading fails and the fallback row
                // comes back.
                Assert.Equal("резерва", XMLSerializingService.DeSerializeObject<TestRow>(path, onFail: () => new TestRow { Code = "резерва" }).Code);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void EncryptionRoundTrip()
        {
            string text = "Потребител: Иван Петров; парола P@ss-2024; номер 0123456789ABCDEF0123456789";

            string encrypted = EncryptionHelper.Encrypt(text);

            // Only the round trip is checked: the output differs from the input, and Decrypt
            // restores it exactly, non-ASCII letters included.
            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, EncryptionHelper.Decrypt(encrypted));
        }
    }
}
