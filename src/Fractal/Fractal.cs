/*
 * Turns an image dropped on the window into a series of 1-bit BMP fractals. colorToBool reduces
 * the picture to a grid of dark and light cells, and scale 1 is that grid as it is. Each later
 * scale replaces every dark cell of the original with a copy of the previous level and every light
 * cell with a blank block, so both sides grow by the original's size at each step.
 * createOutputBitmapFile writes each level as hand-built headers, a two-entry palette and packed
 * rows to output\{scale}.bmp on the desktop, and the levels stop before either side would pass
 * 4096 pixels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Fractal
{
    public partial class Form1 : Form
    {
        #region Eigenschaften

        /// <summary>
        /// Byte count of colorPalette written to each file: two 4-byte entries, which is what a
        /// 1-bit bitmap needs.
        /// </summary>
        private static int colorPaletteSize = 8;
        /// <summary>
        /// Entry 0 is black and entry 1 is white, each stored little-endian as blue, green, red and
        /// reserved. A cleared pixel bit therefore draws a dark cell and a set bit a light one.
        /// </summary>
        private static byte[] colorPalette = Utilities.ConnectByteArrays(Utilities.ToByteArray((uint)0), Utilities.ToByteArray((uint)16777215));
        /// <summary>
        /// Every drop writes to the same folder, so files with the same scale number are
        /// overwritten.
        /// </summary>
        private static string outputPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) + @"\output";
        
        #endregion

        #region Konstruktoren

        public Form1()
        {
            InitializeComponent();
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Only the first dropped file is read. Bitmap throws ArgumentException for files it can't
        /// decode, so those files and images smaller than 2x2 both end in "Illegal file format".
        /// Without the size check, a 1x1 image would never grow and the loop in createOutputBitmap
        /// would not end.
        /// </summary>
        private void label1_DragDrop(object sender, DragEventArgs e)
        {
            object data = e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop);
            if (data != null && data.GetType().Equals(typeof(string[])))
            {
                try
                {
                    using (Bitmap bitmap = new Bitmap(((string[])data)[0]))
                    {
                        if (bitmap.Width < 2 || bitmap.Height < 2)
                        {
                            throw new ArgumentException();
                        }
                        else
                        {
                            createOutputBitmap(bitmap);
                        }
                    }
                }
                catch (ArgumentException)
                {
                    showErrorMessage("Illegal file format");
                }
                catch (Exception ex)
                {
                    showErrorMessage(ex.ToString());
                }
            }
        }

        /// <summary>
        /// True means dark: the channel sum must be below 383. For example, (128,128,127) sums to
        /// 383 and counts as light, while (127,127,128) sums to 382 and counts as dark. Alpha is
        /// ignored.
        /// </summary>
        private bool colorToBool(Color color)
        {
            return color.R + color.G + color.B < 0x80 + 0x80 + 0x7F;
        }

        private void createOutputBitmap(Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            // Indexed row first, as basePixels[y][x], which is why GetPixel takes (l, i).
            bool[][] basePixels = new bool[height][];

            for (int i = 0; i < height; i++)
            {
                basePixels[i] = new bool[width];
                for (int l = 0; l < width; l++)
                {
                    basePixels[i][l] = colorToBool(bitmap.GetPixel(l, i));
                }
            }
            int scale = 1;
            createOutputBitmapFile(scale, basePixels, width, height);

            bool[][] pixels = basePixels;
            int newWidth = width;
            int newHeight = height;
            // Checks whether the next level would still fit before building it. For a 3x3 source
            // the sides go 3, 9, 27, 81, 243, 729, 2187; 2187*3 = 6561 exceeds 4096, so seven
            // files are written.
            while (newWidth * width <= 4096 && newHeight * height <= 4096)
            {
                scale++;
                pixels = createPixels(basePixels, width, height,
                    pixels, ref newWidth, ref newHeight);
                createOutputBitmapFile(scale, pixels, newWidth, newHeight);
            }
        }

        /// <summary>
        /// The writes must keep this order, because offBits in BitmapFileHeader is fixed at 14 + 40
        /// + 8 = 62 bytes, where the pixel rows begin.
        /// </summary>
        private void createOutputBitmapFile(int scale, bool[][] pixels, int width, int height)
        {
            BitmapInfoHeader bitmapInfoHeader = new BitmapInfoHeader((uint)width, (uint)height);
            BitmapFileHeader bitmapfileHeader = new BitmapFileHeader((uint)getSize(
                (int)bitmapInfoHeader.SizeImage));

            Directory.CreateDirectory(outputPath);
            string path = string.Format(@"{0}\{1}.bmp", outputPath, scale);
            using (FileStream fileStream = new FileStream(path,
                FileMode.Create, FileAccess.Write))
            {
                fileStream.Write(bitmapfileHeader.ToByteArray(), 0,
                    BitmapFileHeader.HeaderSize);
                fileStream.Write(bitmapInfoHeader.ToByteArray(), 0,
                    BitmapInfoHeader.HeaderSize);
                fileStream.Write(colorPalette, 0, colorPaletteSize);
                byte[] pixelsByteArray = pixelsToByteArray(pixels, width, height);
                fileStream.Write(pixelsByteArray, 0, pixelsByteArray.Length);
            }
        }

        /// <summary>
        /// On entry, width and height give the size of pixels; on return they hold the new size,
        /// which createOutputBitmap feeds into the next call. Base cell (i, l) fills the block that
        /// starts at row i*height and column l*width. For example, base [[T,F],[T,T]] applied to
        /// itself gives a 4x4 grid whose top-right 2x2 block is all false.
        /// </summary>
        private bool[][] createPixels(bool[][] basePixels, int baseWidth, int baseHeight,
            bool[][] pixels, ref int width, ref int height)
        {
            int newWidth = width * baseWidth;
            int newHeight = height * baseHeight;
            bool[][] newPixels = new bool[newHeight][];
            for (int i = 0; i < newHeight; i++)
            {
                newPixels[i] = new bool[newWidth];
            }
            for (int i = 0; i < baseHeight; i++)
            {
                for (int l = 0; l < baseWidth; l++)
                {
                    if (basePixels[i][l])
                    {
                        for (int j = 0; j < height; j++)
                        {
                            for (int k = 0; k < width; k++)
                            {
                                newPixels[i * height + j][l * width + k] = pixels[j][k];
                            }
                        }
                    }
                    else
                    {
                        for (int j = 0; j < height; j++)
                        {
                            for (int k = 0; k < width; k++)
                            {
                                newPixels[i * height + j][l * width + k] = false;
                            }
                        }
                    }
                }
            }
            width = newWidth;
            height = newHeight;
            return newPixels;
        }

        /// <summary>
        /// Total file size for the file header: both headers, the palette and the padded pixel
        /// rows.
        /// </summary>
        private int getSize(int imageSize)
        {
            return BitmapFileHeader.HeaderSize + BitmapInfoHeader.HeaderSize +
                colorPaletteSize + imageSize;
        }

        private byte[] pixelsToByteArray(bool[][] pixels, int width, int height)
        {
            // Each row takes one bit per pixel, rounded up to a multiple of 4 bytes. For example,
            // width 9 needs (9+31)/32*4 = 4 bytes.
            int lineWidth = (width + 31) / 32 * 4;
            byte[] byteArray = new byte[lineWidth * height];
            for (int i = 0; i < byteArray.Length; i++)
            {
                byteArray[i] = 0;
            }
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    if (!pixels[i][j])
                    {
                        // Rows are stored bottom-up, so row 0 goes last. Bits run from the most
                        // significant bit down, and a bit is set only for light cells. For
                        // example, j = 10 goes to byte 1 with mask 0x20. Each bit is added at most
                        // once into a zeroed byte, so the addition never carries.
                        byteArray[lineWidth * (height - i - 1) + j / 8] += (byte)(0x80 >> (j % 8));
                    }
                }
            }
            return byteArray;
        }

        private void showErrorMessage(string text)
        {
            MessageBox.Show(text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Effect is set only for file drops, so other data can't be dropped and label1_DragDrop
        /// doesn't run for it.
        /// </summary>
        private void label1_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Link;
            }
        }

        #endregion

        #region Designregion

        /// <summary>
        /// The designer container is disposed only on an explicit Dispose, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// label1 fills the client area and has AllowDrop set, so the whole window is the drop
        /// target. Both drag handlers are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AllowDrop = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(194, 168);
            this.label1.TabIndex = 0;
            this.label1.Text = "Drop Here!";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label1.DragDrop += new System.Windows.Forms.DragEventHandler(this.label1_DragDrop);
            this.label1.DragEnter += new System.Windows.Forms.DragEventHandler(this.label1_DragEnter);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(194, 168);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "Form1";
            this.Text = "Fractal";
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;

        #endregion
    }

    static class Utilities
    {
        /// <summary>
        /// Low byte first, which is the byte order BMP headers use.
        /// </summary>
        public static byte[] ToByteArray(ushort value)
        {
            return new byte[] { (byte)(value & 0xFF), (byte)((value & 0xFF00) >> 0x8) };
        }

        public static byte[] ToByteArray(uint value)
        {
            return new byte[] { (byte)(value & 0xFF), (byte)((value & 0xFF00) >> 0x8), 
                (byte)((value & 0xFF0000) >> 0x10), (byte)((value & 0xFF000000) >> 0x18) };
        }

        /// <summary>
        /// Joins the arrays end to end in argument order. The result length is the sum of their
        /// lengths.
        /// </summary>
        public static byte[] ConnectByteArrays(params byte[][] byteArray)
        {
            int total = 0;
            foreach (byte[] array in byteArray)
            {
                total += array.Length;
            }
            byte[] connectedByteArray = new byte[total];
            int i = 0;
            foreach (byte[] array in byteArray)
            {
                Array.Copy(array, 0, connectedByteArray, i, array.Length);
                i += array.Length;
            }
            return connectedByteArray;
        }
    }

    /// <summary>
    /// ToByteArray writes type, size, two reserved words and offBits as 2+4+2+2+4 = 14 bytes. In
    /// little-endian, type 0x4D42 becomes the signature "BM".
    /// </summary>
    class BitmapFileHeader
    {
        #region Attribute

        private uint size;
        private ushort reserved1;
        private ushort reserved2;
        private ushort type = 0x4D42;
        private uint offBits = 0x3E;

        #endregion

        #region Konstruktoren

        public BitmapFileHeader(uint size)
        {
            this.size = size;
        }

        #endregion

        #region Methoden

        public static int HeaderSize { get { return 14; } }

        public byte[] ToByteArray()
        {
            return Utilities.ConnectByteArrays(Utilities.ToByteArray(this.type), 
                Utilities.ToByteArray(this.size), Utilities.ToByteArray(this.reserved1), 
                Utilities.ToByteArray(this.reserved2), Utilities.ToByteArray(this.offBits));
        }

        #endregion
    }

    /// <summary>
    /// A 40-byte header for one plane at 1 bit per pixel, with compression 0 (uncompressed) and
    /// zero resolution and colour counts. A positive height marks the rows as bottom-up, which is
    /// how pixelsToByteArray lays them out.
    /// </summary>
    class BitmapInfoHeader
    {
        #region Attribute

        private uint width;
        private uint height;
        private uint size = 0x28;
        private ushort planes = 0x1;
        private ushort bitCount = 0x1;
        private uint compression;
        private uint sizeImage;
        private uint xPixPerMeter;
        private uint yPixPerMeter;
        private uint clrUsed;
        private uint clrImportant;

        #endregion

        #region Konstruktoren

        public BitmapInfoHeader(uint width, uint height)
        {
            this.width = width;
            this.height = height;
            // Uses the same padded row size as pixelsToByteArray. For example, a 9x9 image gives 4
            // bytes per row times 9 rows, or 36.
            this.sizeImage = (width + 31) / 32 * 4 * height;
        }

        #endregion

        #region Methoden

        public static int HeaderSize { get { return 40; } }

        public uint SizeImage { get { return this.sizeImage; } }

        public byte[] ToByteArray()
        {
            return Utilities.ConnectByteArrays(Utilities.ToByteArray(this.size),
                Utilities.ToByteArray(this.width),
                Utilities.ToByteArray(this.height),
                Utilities.ToByteArray(this.planes),
                Utilities.ToByteArray(this.bitCount),
                Utilities.ToByteArray(this.compression),
                Utilities.ToByteArray(this.sizeImage),
                Utilities.ToByteArray(this.xPixPerMeter),
                Utilities.ToByteArray(this.yPixPerMeter),
                Utilities.ToByteArray(this.clrUsed),
                Utilities.ToByteArray(this.clrImportant));
        }

        #endregion
    }
}
