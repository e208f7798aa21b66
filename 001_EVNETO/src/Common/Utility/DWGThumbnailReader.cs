/*
 * Reads a preview image embedded in a drawing file and returns it as a Bitmap. An integer near the
 * start of the file, plus 20, gives the position of a count byte followed by a table of image
 * entries. The table is scanned for the first entry of a handled type. Returns null when the count
 * is 0 or 1, when a type 3 entry comes first, or when no entry matches. The file is opened with
 * FileShare.ReadWrite so it can be read while another process has it open.
 */
using System;
using System.Drawing;
using System.IO;

namespace EVNETO.Common.Utility
{
    internal class DWGThumbnailReader
    {
        public static Bitmap GetBitmap(string fileName)
        {
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var reader = new BinaryReader(fs))
                {
                    fs.Seek(0xD, SeekOrigin.Begin);
                    fs.Seek(20 + reader.ReadInt32(), SeekOrigin.Begin);
                    byte numberOfPics = reader.ReadByte();
                    if (numberOfPics <= 1)
                    {
                        return null;
                    }
                    int startPos, size;
                    int picType;
                    // Each entry is 9 bytes: a type byte, a 32-bit start offset and a 32-bit size.
                    // Entries of other types are passed over and the next one is read.
                    for (int i = 0; i < numberOfPics; i++)
                    {
                        picType = reader.ReadByte();
                        startPos = reader.ReadInt32();
                        size = reader.ReadInt32();

                        if (picType == 0x2)
                        {
                            // Reads two fields inside the record: the 16-bit value at 0xE bytes in
                            // and the 32-bit value 4 bytes after it. It then seeks back to copy
                            // the whole record of size bytes.
                            fs.Seek(startPos, SeekOrigin.Begin);
                            reader.ReadBytes(0xE);
                            ushort bitsPerPixel = reader.ReadUInt16();
                            reader.ReadBytes(0x4);
                            uint dataLength = reader.ReadUInt32();
                            fs.Seek(startPos, SeekOrigin.Begin);
                            byte[] datas = reader.ReadBytes(size);

                            // For example, 8 bits per pixel gives 4 * 2^8 = 1024 and 4 bits gives
                            // 64; 9 or more bits, such as 24, gives 0.
                            double colorsPad = bitsPerPixel < 0x9 ? 0x4 * Math.Pow(0x2, bitsPerPixel) : 0x0;
                            uint colorsSize = (uint)Math.Truncate(colorsPad);
                            using (var ms = new MemoryStream())
                            {
                                using (var writer = new BinaryWriter(ms))
                                {
                                    // Writes a 14-byte prefix before the record: a 16-bit marker,
                                    // a 32-bit total length, two zero 16-bit words and a 32-bit
                                    // offset. Length and offset both grow with colorsSize, so for
                                    // 8 bits and dataLength 5000 the length is 0x36 + 1024 + 5000.
                                    writer.Write((ushort)0x4D42);
                                    uint fileLength = 0x36 + colorsSize + dataLength;
                                    writer.Write(fileLength);
                                    writer.Write((ushort)0x0);
                                    writer.Write((ushort)0x0);
                                    uint bitMapPad = 0x36 + colorsSize;
                                    writer.Write(bitMapPad);
                                    writer.Write(datas);
                                    ms.Position = 0;
                                    // The decoded image is copied into a new Bitmap because the
                                    // stream and the first Bitmap are disposed when the using
                                    // blocks end.
                                    using (var image = new Bitmap(ms))
                                    {
                                        return new Bitmap(image);
                                    }
                                }
                            }
                        }
                        else if (picType == 0x6)
                        {
                            fs.Seek(startPos, SeekOrigin.Begin);
                            using (var ms = new MemoryStream())
                            {
                                // Copies everything from startPos to the end of the file, not just
                                // size bytes, and lets Bitmap.FromStream detect the format.
                                fs.CopyTo(ms, startPos);
                                ms.Position = 0;
                                using (var image = Bitmap.FromStream(ms))
                                {
                                    return new Bitmap(image);
                                }
                            }
                        }
                        else if (picType == 0x3)
                        {
                            // A type 3 entry ends the search with null even when later entries
                            // would match.
                            return null;
                        }
                    }
                }
            }
            return null;
        }
    }
}
