/*
 * Loads a single two-dimensional FITS image with 16-bit samples and renders it as a grayscale
 * bitmap. read walks the header in 2880-byte blocks of 80-character cards until a card with the
 * END keyword appears, storing recognised values in the fields. It then checks those values and
 * reads naxis1 by naxis2 raw samples into shortData. CreateBitmap must run after read: it uses
 * those dimensions, shortData and bzero, swaps each sample's byte order, scales it to 0–255 and
 * writes it to all three colour channels.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;

namespace AstroBlinker
{
    class FITS
    {
        private const int HDR_LINE_LENGTH = 80;
        /// <summary>
        /// HDR_LENGTH must stay equal to HDR_LINE_COUNT times HDR_LINE_LENGTH, or the card loop
        /// reads past or short of the block it just filled.
        /// </summary>
        private const int HDR_LINE_COUNT = 36; //36*80  = 2880
        private const int HDR_LENGTH = 2880;
        private const int KEYWORD_LENGTH = 8;

        private const string KW_SIMPLE = "SIMPLE";
        private const string KW_BITPIX = "BITPIX";
        private const string KW_NAXIS = "NAXIS";
        private const string KW_NAXIS1 = "NAXIS1";
        private const string KW_NAXIS2 = "NAXIS2";
        private const string KW_BSCALE = "BSCALE";
        private const string KW_BZERO = "BZERO";
        private const string KW_END_OF_HEADER = "END";

        public bool simple;
        public int bitpix;
        public int naxis;
        public int naxis1;
        public int naxis2;
        /// <summary>
        /// Both keep 0 when their keywords are absent; CreateBitmap adds bzero to each sample.
        /// </summary>
        double bscale;
        double bzero;
        /// <summary>
        /// Indexed [x, y], with x below naxis1 and y below naxis2; values are stored as ReadInt16
        /// returns them, so the big-endian swap happens only in CreateBitmap.
        /// </summary>
        public short[,] shortData;

        public void read(string fileName)
        {
            using (System.IO.FileStream fsIn = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                using (System.IO.BinaryReader binReaderFile = new System.IO.BinaryReader(fsIn))
                {

                    bool bEndHeader = false;
                    byte[] bytesBlockFITS;

                    do
                    {
                        //READ Header in single block 2880 bytes, 36 lines fits 80 lines
                        bytesBlockFITS = new byte[HDR_LENGTH];

                        //read header in one call
                        int bytesRead = binReaderFile.Read(bytesBlockFITS, 0, HDR_LENGTH);
                        // A short final read leaves the rest of the block as zero bytes; only a
                        // read of zero bytes ends the search with an error.
                        if (bytesRead <= 0)
                            throw new Exception("END keyword not found before end of file");
                        int lineFITS = 0;

                        // Each whole block is consumed, so when the do-while ends the stream sits
                        // at the block boundary where the data begins.
                        for (lineFITS = 0; lineFITS < HDR_LINE_COUNT; lineFITS++)
                        {
                            // Header cards are ASCII, so UTF-8 decoding gives one character per
                            // byte and Substring offsets match byte columns.
                            string line = System.Text.Encoding.UTF8.GetString(bytesBlockFITS, lineFITS * HDR_LINE_LENGTH, HDR_LINE_LENGTH);
                            //parse header line
                            //keyword part
                            string keyword = (line.Substring(0, KEYWORD_LENGTH)).Trim();

                            switch (keyword)
                            {
                                case KW_SIMPLE:
                                    this.simple = this.GetValueBool(line);
                                    break;
                                case KW_BITPIX:
                                    this.bitpix = this.GetValueInt(line);
                                    break;
                                case KW_NAXIS:
                                    this.naxis = this.GetValueInt(line);
                                    break;
                                case KW_NAXIS1:
                                    this.naxis1 = this.GetValueInt(line);
                                    break;
                                case KW_NAXIS2:
                                    this.naxis2 = this.GetValueInt(line);
                                    break;
                                case KW_BSCALE:
                                    this.bscale = this.GetValueDouble(line);
                                    break;
                                case KW_BZERO:
                                    this.bzero = this.GetValueDouble(line);
                                    break;

                                // The flag does not leave the for loop; cards after END in the
                                // same block are still parsed, and the do-while tests the flag
                                // only after the block.
                                case KW_END_OF_HEADER:
                                    //after header end
                                    bEndHeader = true;
                                    break;
                                default:
                                    //keyword not implemented - skip                                      
                                    break;
                            }
                        }
                    } while (bEndHeader == false);

                    //HDU HEADER READED
                    //VALIDATE
                    if (this.simple == false)
                        throw new Exception("SIMPLE must be T");
                    if (this.naxis != 2)
                        throw new Exception("NAXIS must be 2");
                    if (this.bitpix != 16)
                        throw new Exception("BITPIX must be 16");
                    if (this.naxis1 < 0 || this.naxis2 < 0)
                        throw new Exception("NAXIS1 and NAXIS2 must not be negative");
                    // Computed in long so large dimensions cannot overflow: 50000 by 50000 samples
                    // at two bytes each is 5,000,000,000 bytes, beyond int range.
                    long dataBytes = (long)this.naxis1 * this.naxis2 * 2L;
                    if (dataBytes > fsIn.Length - fsIn.Position)
                        throw new Exception("Data size given by NAXIS1 and NAXIS2 exceeds file length");

                    //allocate memory
                    shortData = new short[this.naxis1, this.naxis2];

                    // Rows are the outer loop because the file stores the naxis1 values of one row
                    // consecutively.
                    for (int y = 0; y < this.naxis2; ++y)
                    {
                        for (int x = 0; x < this.naxis1; ++x)
                        {
                            // BinaryReader decodes little-endian, so each value here has the
                            // file's byte order reversed.
                            shortData[x, y] = binReaderFile.ReadInt16();
                        }
                    }
                }
            }
        }

        public Bitmap CreateBitmap()
        {
            Bitmap bmp = new Bitmap(this.naxis1, this.naxis2, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);

            int bytesPerPixel = System.Drawing.Image.GetPixelFormatSize(bmp.PixelFormat) / 8;
            // Stride can exceed width times bytesPerPixel because rows are padded; padding bytes
            // stay zero, and the whole buffer is copied in one call.
            int byteCount = bmpData.Stride * bmp.Height;
            byte[] pixels = new byte[byteCount];
            IntPtr ptrFirstPixel = bmpData.Scan0;
            for (int y = 0; y < this.naxis2; ++y)
            {
                int xpos = y * bmpData.Stride;

                for (int x = 0; x < this.naxis1; ++x)
                {
                    short ldat = shortData[x, y];

                    // FITS data is big endian
                    byte[] twobytes = BitConverter.GetBytes(ldat);
                    Array.Reverse(twobytes);
                    ldat = BitConverter.ToInt16(twobytes, 0);

                    // With bzero 32768, raw -32768 maps to 0, raw 0 to 32768/65535*255 ≈ 127.5,
                    // cast to 127, and raw 32767 to 255.
                    double fdat = (ldat + bzero) / 65535;

                    fdat *= 255;
                    // The clamp keeps the byte cast in range when bzero moves values outside
                    // 0..65535.
                    if (fdat < 0)
                        fdat = 0;
                    else if (fdat > 255)
                        fdat = 255;

                    byte bdat = (byte)(fdat);

                    // Each pixel takes three bytes; writing the same value to all three channels
                    // gives gray.
                    int ofs = x * bytesPerPixel + xpos;
                    pixels[ofs] = bdat;
                    pixels[ofs + 1] = bdat;
                    pixels[ofs + 2] = bdat;
                }
            }
            // The copy must come before UnlockBits so the pixels are committed to the bitmap.
            Marshal.Copy(pixels, 0, ptrFirstPixel, pixels.Length);
            bmp.UnlockBits(bmpData);
            return bmp;
        }

        private bool GetValueBool(string line)
        {
            // Index 29 is column 30, where a fixed-format logical value sits.
            return (line[29] == 'T'); //T or F
        }

        private int GetValueInt(string line)
        {
            // Columns 10 through 30 hold the fixed-format value; Convert.ToInt32 accepts
            // surrounding spaces but throws FormatException for other text, such as a decimal.
            return Convert.ToInt32(line.Substring(9, 21));
        }

        private double GetValueDouble(string line)
        {
            // FITS writes a period as the decimal mark, whatever the reader's culture.
            return Convert.ToDouble(line.Substring(9, 21), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
