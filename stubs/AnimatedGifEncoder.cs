// Stand-in for the outside GIF library Gif.Components (its AnimatedGifEncoder), which no package
// registry here serves. Only the members that Form1 calls. Each frame is encoded as a one-frame
// GIF by System.Drawing; Finish joins the frames' image blocks into one looping GIF89a file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Gif.Components
{
    public class AnimatedGifEncoder
    {
        private string fileName;
        private int delay; // hundredths of a second
        private int repeat;
        private List<byte[]> frames = new List<byte[]>();

        public void Start(string fileName)
        {
            this.fileName = fileName;
            frames.Clear();
        }

        public void SetDelay(int milliseconds)
        {
            delay = milliseconds / 10;
        }

        /// <summary>
        /// How often the animation repeats; 0 loops forever.
        /// </summary>
        public void SetRepeat(int count)
        {
            repeat = count;
        }

        public void AddFrame(Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Gif);
                frames.Add(ms.ToArray());
            }
        }

        public void Finish()
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(fileName)))
            {
                w.Write(System.Text.Encoding.ASCII.GetBytes("GIF89a"));
                // The logical screen takes the first frame's size and has no global colour table.
                w.Write(frames[0], 6, 4);
                w.Write(new byte[] { 0, 0, 0 });
                // NETSCAPE2.0 application extension with the loop count
                w.Write(new byte[] { 0x21, 0xFF, 11 });
                w.Write(System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0"));
                w.Write(new byte[] { 3, 1, (byte)repeat, (byte)(repeat >> 8), 0 });
                foreach (byte[] frame in frames)
                {
                    // graphic control extension with the delay
                    w.Write(new byte[] { 0x21, 0xF9, 4, 0, (byte)delay, (byte)(delay >> 8), 0, 0 });
                    writeImageBlock(w, frame);
                }
                w.Write((byte)0x3B);
            }
        }

        /*
         * Copies the first image of a one-frame GIF, its global colour table made its local one
         */
        private static void writeImageBlock(BinaryWriter w, byte[] gif)
        {
            int globalTable = (gif[10] & 0x80) != 0 ? 3 << ((gif[10] & 7) + 1) : 0;
            int pos = 13 + globalTable;
            // skip the extensions before the image descriptor
            while (gif[pos] == 0x21)
            {
                pos += 2;
                while (gif[pos] != 0)
                    pos += gif[pos] + 1;
                pos++;
            }
            if (gif[pos] != 0x2C)
                throw new InvalidDataException("No image in the encoded frame");

            byte packed = gif[pos + 9];
            w.Write(gif, pos, 9);
            if ((packed & 0x80) == 0 && globalTable > 0)
            {
                w.Write((byte)((packed & 0x40) | 0x80 | (gif[10] & 7)));
                w.Write(gif, 13, globalTable);
                pos += 10;
            }
            else
            {
                int localTable = (packed & 0x80) != 0 ? 3 << ((packed & 7) + 1) : 0;
                w.Write(gif, pos + 9, 1 + localTable);
                pos += 10 + localTable;
            }
            // LZW code size, then the data sub-blocks up to and with the empty one
            int start = pos++;
            while (gif[pos] != 0)
                pos += gif[pos] + 1;
            w.Write(gif, start, pos + 1 - start);
        }
    }
}
