/*
 * Tests Form1's drop handling. Each test writes small PNG pictures with a fixed dark pattern into
 * a temporary desktop folder and calls the protected OnDragDrop on label1 through reflection. It
 * then checks either the 1-bit BMP levels written to the output folder or the text of the error
 * box that the drop showed. The environment variable is set in the static constructor, and the
 * folder is recreated for each test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Fractal.Forms.Tests
{
    public class DropTests
    {
        // Form1 takes its output folder from the desktop folder when the type is first used.
        static readonly string desktop = Path.Combine(Path.GetTempPath(), "fractal-forms-tests");
        static readonly string output = Path.Combine(desktop, "output");

        static DropTests()
        {
            // A static constructor runs before any instance is made or any test runs, so the
            // variable is set before Form1 is first used.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
        }

        public DropTests()
        {
            // Leftovers from an earlier test are removed, so output checks start from an empty
            // folder.
            if (Directory.Exists(desktop)) Directory.Delete(desktop, true);
            Directory.CreateDirectory(desktop);
        }

        static bool Dark(int x, int y)
        {
            // About one pixel in five is dark: (0, 0), (2, 1) and (5, 0) are dark, while (1, 0) is
            // not.
            return (x + 3 * y) % 5 == 0;
        }

        static string Picture(int width, int height)
        {
            string path = Path.Combine(desktop, width + "x" + height + ".png");
            using (var bitmap = new Bitmap(width, height))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bitmap.SetPixel(x, y, Dark(x, y) ? Color.FromArgb(20, 30, 40) : Color.FromArgb(230, 220, 210));
                bitmap.Save(path);
            }
            return path;
        }

        /// <summary>
        /// Drops the file on the label as the window would and returns the text of the message box
        /// that the drop showed, closing it, or null.
        /// </summary>
        static string Drop(string file)
        {
            string message = null;
            using (var form = new Form1())
            using (var timer = new Timer { Interval = 50 })
            {
                // Form1 shows the message box modally, so OnDragDrop does not return until the box
                // closes. The timer keeps ticking inside that modal loop, reads the box's private
                // msgbox_text field, and closes the box.
                timer.Tick += (s, e) =>
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Error").ToList())
                    {
                        message = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                        box.Close();
                    }
                };
                timer.Start();
                var data = new DataObject(DataFormats.FileDrop, new[] { file });
                // Calling the protected handler directly skips the real drag machinery.
                typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form.Controls["label1"], new object[] { new DragEventArgs(data, 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link) });
            }
            return message;
        }

        [Fact]
        public void DroppedPictureBecomesOneBitLevels()
        {
            Assert.Null(Drop(Picture(16, 16)));

            Assert.Equal(new[] { "1.bmp", "2.bmp", "3.bmp" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n));
            int side = 16;
            foreach (int level in new[] { 1, 2, 3 })
            {
                byte[] file = File.ReadAllBytes(Path.Combine(output, level + ".bmp"));
                Assert.Equal("BM", "" + (char)file[0] + (char)file[1]);
                Assert.Equal(file.Length, BitConverter.ToInt32(file, 2));
                Assert.Equal(side, BitConverter.ToInt32(file, 18));
                Assert.Equal(side, BitConverter.ToInt32(file, 22));
                // These are the BMP header fields: the file size at offset 2, the width at 18, the
                // height at 22 and the bits per pixel at 28. The side grows 16, 256, 4096 from
                // level to level.
                Assert.Equal(1, BitConverter.ToInt16(file, 28));
                side *= 16;
            }
            // Level 2 holds a copy of level 1 in the block of each dark pixel, and dark stays black.
            using (var level2 = new Bitmap(Path.Combine(output, "2.bmp")))
            {
                for (int y = 0; y < 256; y++)
                    for (int x = 0; x < 256; x++)
                        Assert.Equal(Dark(x / 16, y / 16) && Dark(x % 16, y % 16) ? 0 : 255, level2.GetPixel(x, y).R);
            }
        }

        [Fact]
        public void NoPictureOrTooSmallShowsErrorAndWritesNothing()
        {
            string text = Path.Combine(desktop, "notes.txt");
            File.WriteAllText(text, "no picture");

            Assert.Equal("Illegal file format", Drop(text));
            Assert.Equal("Illegal file format", Drop(Picture(1, 1)));
            // After a rejected drop, not even the output folder is created.
            Assert.False(Directory.Exists(output));
        }
    }
}
