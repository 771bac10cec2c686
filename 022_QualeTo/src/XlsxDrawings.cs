/*
 * Keeps a sheet's pictures in insertion order. Each picture is described by its bytes, its image
 * type, the cell holding its top-left corner with pixel offsets, and its size in pixels. The
 * picture constructor checks the bytes, detects the type from the leading signature bytes and
 * reads the starting width and height from the image header, so a new picture keeps its own
 * proportions until SetSize is called. New pictures enter the collection through AddPicture, and
 * CopyFrom adds shallow clones of another collection's pictures.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace QualeTo
{
    /// <summary>Колекцията от картинки в листа. Позиционира се една по една през <see cref="XlsxPicture"/>.</summary>
    public sealed class XlsxDrawings : IEnumerable<XlsxPicture>
    {
        private readonly List<XlsxPicture> _pictures = new List<XlsxPicture>();

        public int Count { get { return _pictures.Count; } }

        public XlsxPicture AddPicture(string name, byte[] image)
        {
            var picture = new XlsxPicture(name, image);
            _pictures.Add(picture);
            return picture;
        }

        public XlsxPicture AddPicture(string name, System.IO.Stream image)
        {
            // The stream is read from its current position to its end. Only the buffer is disposed
            // here, so the caller's stream stays open.
            using (var buffer = new System.IO.MemoryStream())
            {
                image.CopyTo(buffer);
                return AddPicture(name, buffer.ToArray());
            }
        }

        internal void CopyFrom(XlsxDrawings other)
        {
            foreach (XlsxPicture picture in other._pictures)
            {
                // MemberwiseClone makes a shallow copy. Position and size are independent
                // afterwards, but both pictures refer to the same Image byte array.
                _pictures.Add(picture.Clone());
            }
        }

        public IEnumerator<XlsxPicture> GetEnumerator()
        {
            return _pictures.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Една картинка. Позиционира се в кои редове и колони започва, с отместване от горния ляв им ъгъл.</summary>
    public sealed class XlsxPicture
    {
        internal XlsxPicture(string name, byte[] image)
        {
            // 24 bytes is the least that ReadSize needs, because its PNG branch reads up to index
            // 23. Shorter or null input is rejected before any header byte is read.
            if (image == null || image.Length < 24)
            {
                throw new ArgumentException("Празна картинка");
            }

            Name = name ?? "Картинка";
            Image = image;
            // DetectExtension must run before ReadSize. It throws for anything other than the
            // three accepted types, and ReadSize relies on that when it picks its branch from the
            // first byte alone.
            Extension = DetectExtension(image);

            int width;
            int height;
            ReadSize(image, out width, out height);
            // A read size of zero or less, as when no JPEG size block is found, falls back to 100
            // pixels.
            WidthPixels = width > 0 ? width : 100;
            HeightPixels = height > 0 ? height : 100;
        }

        public string Name { get; private set; }
        public byte[] Image { get; private set; }

        /// <summary>png, jpeg или gif - по сигнатурите, без да иска разширение от името.</summary>
        public string Extension { get; private set; }

        /// <summary>Началото на картинката. Индексите са 0-базирани, както в чертежа.</summary>
        public int FromRow { get; private set; }
        public int FromRowOffsetPixels { get; private set; }
        public int FromColumn { get; private set; }
        public int FromColumnOffsetPixels { get; private set; }

        public int WidthPixels { get; private set; }
        public int HeightPixels { get; private set; }

        public void SetPosition(int row, int rowOffsetPixels, int column, int columnOffsetPixels)
        {
            // Negative values are clamped to zero rather than rejected.
            FromRow = Math.Max(0, row);
            FromRowOffsetPixels = Math.Max(0, rowOffsetPixels);
            FromColumn = Math.Max(0, column);
            FromColumnOffsetPixels = Math.Max(0, columnOffsetPixels);
        }

        public void SetSize(int widthPixels, int heightPixels)
        {
            // Sizes are clamped to at least one pixel.
            WidthPixels = Math.Max(1, widthPixels);
            HeightPixels = Math.Max(1, heightPixels);
        }

        internal XlsxPicture Clone()
        {
            return (XlsxPicture)MemberwiseClone();
        }

        private static string DetectExtension(byte[] image)
        {
            if (image[0] == 0x89 && image[1] == 0x50 && image[2] == 0x4E && image[3] == 0x47)
            {
                return "png";
            }

            if (image[0] == 0xFF && image[1] == 0xD8)
            {
                return "jpeg";
            }

            if (image[0] == 0x47 && image[1] == 0x49 && image[2] == 0x46)
            {
                return "gif";
            }

            throw new ArgumentException("Картинката е PNG, JPEG или GIF");
        }

        /// <summary>Размерите от заглавието - за да изглежда картинката като в началото.</summary>
        private static void ReadSize(byte[] image, out int width, out int height)
        {
            width = 0;
            height = 0;

            if (image[0] == 0x89)
            {
                // PNG: IHDR е първият блок, размерите му са след 8 байта сигнатура, 4 байта дължина и 4 байта тип.
                width = (image[16] << 24) | (image[17] << 16) | (image[18] << 8) | image[19];
                // Each value is four bytes, read big-endian. For example, bytes 00 00 01 90 give
                // 400.
                height = (image[20] << 24) | (image[21] << 16) | (image[22] << 8) | image[23];
                return;
            }

            if (image[0] == 0x47)
            {
                // GIF: ширината и височината са по два байта, младшият е първи.
                width = image[6] | (image[7] << 8);
                // Each value is two bytes, low byte first. For example, bytes 90 01 give 0x0190,
                // which is 400.
                height = image[8] | (image[9] << 8);
                return;
            }

            // JPEG: блоковете се пропускат, докато се стигне до този с размерите.
            int position = 2;
            // Scanning starts after the two-byte start marker. The loop bound keeps every read, up
            // to position + 8, inside the array. If the end is reached first, both sizes stay
            // zero.
            while (position + 9 < image.Length)
            {
                // Bytes other than 0xFF are skipped one at a time until the next marker.
                if (image[position] != 0xFF)
                {
                    position++;
                    continue;
                }

                byte marker = image[position + 1];
                int length = (image[position + 2] << 8) | image[position + 3];

                // For a marker in this range, other than the three excluded values, height and
                // width are the 16-bit big-endian values at offsets 5 and 7 from the 0xFF byte.
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = (image[position + 5] << 8) | image[position + 6];
                    width = (image[position + 7] << 8) | image[position + 8];
                    return;
                }

                // Otherwise the scan moves 2 + length past the 0xFF byte. For example, length 16
                // read at position 2 moves it to 20.
                position += 2 + length;
            }
        }
    }
}
