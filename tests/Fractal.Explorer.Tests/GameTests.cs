/*
 * Runs the Game one frame at a time with RunOneFrame and fakes key presses by writing into the
 * Keyboard class's private key list. Each test checks three things: console text captured when the
 * test object is built, the game's colour grid, and its camera fields. Start builds the game and
 * draws its first frame, and Press holds a key for a number of frames. Config's fields are static,
 * so one test's values carry over into later ones unless that test sets them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fractal.Explorer.Tests
{
    /// <summary>
    /// Runs the real game frame by frame with the settings of the shipped App.config.
    /// </summary>
    public class GameTests : IDisposable
    {
        /// <summary>
        /// Output returns this text and then empties it, so each check sees only what was written
        /// since the last call.
        /// </summary>
        readonly StringWriter console = new StringWriter();
        Game game;

        public GameTests()
        {
            // xUnit builds a new instance for each test, so every test writes to its own fresh
            // writer.
            Console.SetOut(console);
        }

        public void Dispose()
        {
            // The game is still null in a test that never calls Start, such as the config test.
            game?.Dispose();
        }

        void Start()
        {
            game = new Game();
            // One frame draws the first, coarsest pass, which is in blocks of 8 pixels according
            // to the Blocky(8) check.
            game.RunOneFrame();
        }

        /// <summary>
        /// Holds the key for one frame in the list that the platform fills from its key events.
        /// </summary>
        void Press(Keys key, int frames = 1)
        {
            // This reads the private static field _keys by name, so the helper breaks if that
            // field is renamed or changes type.
            var keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            keys.Add(key);
            // The key stays held for all of these frames and is released only after the last one.
            for (int i = 0; i < frames; i++) game.RunOneFrame();
            keys.Remove(key);
        }

        string Output()
        {
            string text = console.ToString();
            console.GetStringBuilder().Clear();
            return text;
        }

        bool Blocky(int size)
        {
            for (int x = 0; x < 1600; x++)
                for (int y = 0; y < 900; y++)
                    if (game.grid[x, y] != game.grid[x - x % size, y - y % size]) return false;
            return true;
        }

        [Fact]
        public void LoadFileReadsEveryShippedKey()
        {
            // Every field starts at a value that differs from the file's value, so the asserts
            // below can only pass if LoadFile read each key.
            Config.DEBUG = Config.fullscreen = true;
            Config.gridWidth = Config.gridHeight = Config.initResolution = Config.maxIterations = 1;
            Config.camMoveSpeed = Config.camZoomSpeed = Config.Z_re = Config.Z_im = Config.Z_d = 5;

            Config.LoadFile();

            Assert.Equal((false, 1600, 900, 8, false, 2000), (Config.DEBUG, Config.gridWidth, Config.gridHeight, Config.initResolution, Config.fullscreen, Config.maxIterations));
            Assert.Equal((0.02, 1.1, 0.0, 0.0, 0.01), (Config.camMoveSpeed, Config.camZoomSpeed, Config.Z_re, Config.Z_im, Config.Z_d));
            Assert.Contains("Loading settings from file: Successful!", Output());
        }

        [Fact]
        public void StartDrawsCoarseToFineThenStops()
        {
            Start();

            Assert.Contains("Loaded: ResolutionWidth=1600", Output());
            Assert.Equal(new Rectangle(0, 0, 1600, 900), game.GraphicsDevice.Viewport.Bounds);
            Assert.True(Blocky(8));
            foreach (int res in new[] { 4, 2, 1 })
            {
                game.RunOneFrame();
                Assert.Contains("1/" + res + ": ", Output());
            }
            Assert.False(Blocky(2));
            // The centre is c = 0, inside the set; c = 0.3 escapes after a dozen steps.
            Assert.Equal(Color.Black, game.grid[800, 450]);
            Assert.NotEqual(Color.Black, game.grid[920, 450]);

            game.RunOneFrame();
            // Once the 1/1 pass is done, a further frame logs no new pass.
            Assert.DoesNotContain("1/", Output());
        }

        [Fact]
        public void ArrowsPanAndKeypadZoomsAroundTheCentre()
        {
            Start();
            var before = (Color[,])game.grid.Clone();
            // This call only throws away the text written during Start.
            Output();

            Press(Keys.Right);
            Assert.Contains("1/8: ", Output());
            Press(Keys.Down);
            // One frame of an arrow key moves the offset by 32, with Right adding to x and Down
            // adding to y.
            Assert.Equal((32, 32), (game.camOffsetX, game.camOffsetY));
            Assert.NotEqual(before.Cast<Color>(), game.grid.Cast<Color>());

            Press(Keys.Add);
            Assert.Equal(1 / 1.1, game.camZoom, 12);
            // Zooming in divides camZoom by 1.1 and multiplies the offset by 1.1, so 32 becomes
            // 35.2; Subtract then brings both back to 1 and 32.
            Assert.Equal(32 * 1.1, game.camOffsetX, 9);
            Press(Keys.Subtract);
            Assert.Equal(1, game.camZoom, 12);
            Press(Keys.Left);
            Press(Keys.Up);
            // After Left and Up each take 32 away, only floating-point error from the ×1.1 and
            // ÷1.1 steps is left, so the values are rounded before comparing.
            Assert.Equal((0, 0), (Math.Round(game.camOffsetX, 9), Math.Round(game.camOffsetY, 9)));
        }

        [Fact]
        public void StarAndSlashChangeIterationsButNotBelowOne()
        {
            Start();

            Press(Keys.Multiply);
            // Star adds one iteration and slash removes one; from 1, slash leaves the count at 1.
            Assert.Contains("Iterations=2001", Output());
            Press(Keys.Divide);
            Assert.Equal(2000, Config.maxIterations);

            Config.maxIterations = 1;
            Press(Keys.Divide);
            Assert.Equal(1, Config.maxIterations);
        }

        [Fact]
        public void HomeEndAndPageKeysStepTheStartValueAndSnapToZero()
        {
            Start();
            var before = (Color[,])game.grid.Clone();

            Press(Keys.Home);
            Assert.Equal(0.01, Config.Z_re);
            Press(Keys.PageDown);
            Assert.Equal(-0.01, Config.Z_im);
            Assert.NotEqual(before.Cast<Color>(), game.grid.Cast<Color>());

            Config.Z_re = 0.005;
            Press(Keys.End);
            Config.Z_im = -0.005;
            Press(Keys.PageUp);
            // Each step is Z_d = 0.01, so 0.005 minus 0.01 would give -0.005, but the value
            // becomes 0 instead; PageUp does the same from -0.005.
            Assert.Equal((0.0, 0.0), (Config.Z_re, Config.Z_im));
        }

        [Fact]
        public void F12SavesOneScreenshotOfTheWindow()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string working = Directory.GetCurrentDirectory();
            // The screenshot is written to the working directory, so a fresh temp folder becomes
            // the working directory until the finally block restores it.
            Directory.SetCurrentDirectory(folder);
            try
            {
                Start();
                var shown = game.grid.Cast<Color>().ToArray();

                // F12 is held for two frames, but only one file may appear, so a held key saves
                // once.
                Press(Keys.F12, 2);

                string file = Assert.Single(Directory.GetFiles(folder));
                Assert.Matches(@"^\d\d-\d\d-\d\d \d\d\.\d\d\.\d\d\.png$", Path.GetFileName(file));
                Assert.Single(Regex.Matches(Output(), "Screenshot saved as \"" + Regex.Escape(Path.GetFileName(file)) + "\""));
                using (var picture = Texture2D.FromFile(game.GraphicsDevice, file))
                {
                    Assert.Equal((1600, 900), (picture.Width, picture.Height));
                    var pixels = new Color[1600 * 900];
                    picture.GetData(pixels);
                    // The grid is indexed [x, y]; the picture row by row.
                    int same = 0;
                    for (int i = 0; i < pixels.Length; i++)
                        if (pixels[i] == shown[(i % 1600) * 900 + i / 1600]) same++;
                    // At least 99% of pixels must match, so a few may differ.
                    Assert.True(same > pixels.Length * 0.99, same + " of " + pixels.Length);
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(working);
                Directory.Delete(folder, true);
            }
        }
    }
}
