/*
 * Renders an escape-time fractal of z = z² + c into a colour grid, and lets the keyboard pan,
 * zoom, change the iteration limit and move the starting z. While a redraw is pending, Update
 * computes the whole grid at a coarse block size and halves the block each frame until single
 * pixels are done. Each key other than F12 calls resetZoom, which restarts that coarse-to-fine
 * sequence. Draw paints the grid one pixel at a time, and F12 saves the back buffer as a PNG.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Fractal
{
    public class Game : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        KeyboardState oldState;

        Texture2D textureWhitePixel;

        public Color[,] grid;

        /// <summary>
        /// WIDTH and HEIGHT come from the same settings as the preferred back buffer size, so grid
        /// has one cell per screen pixel.
        /// </summary>
        int WIDTH, HEIGHT;
        public static int steps;
        /// <summary>
        /// update is true while refinement passes remain, and res is the block size of the next
        /// pass.
        /// </summary>
        bool update;
        Color[] palette;
        int paletteSize;
        int res;

        /// <summary>
        /// The offsets are in screen pixels before zoom scaling. The complex point at the screen
        /// centre is offset * (4 / WIDTH) * camZoom.
        /// </summary>
        public double camOffsetX, camOffsetY, camZoom;

        [DllImport("kernel32")]
        private static extern bool AllocConsole();

        public Game()
        {
            // Opens a console window so that the settings log and the progress lines from Update
            // are visible.
            AllocConsole();
            Console.WriteLine("Console started");

            // Settings must load before the graphics manager reads the fullscreen flag and the
            // size.
            Config.LoadFile();

            // With no fixed time step, Update runs once per frame. Held keys therefore act once
            // per frame, and each refinement pass takes one frame.
            this.IsFixedTimeStep = false;
            graphics = new GraphicsDeviceManager(this);
            graphics.IsFullScreen = Config.fullscreen;
            graphics.PreferredBackBufferWidth = Config.gridWidth;
            graphics.PreferredBackBufferHeight = Config.gridHeight;
            Content.RootDirectory = "Content";

        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            Console.WriteLine("Initializing variables");
            WIDTH = Config.gridWidth;
            HEIGHT = Config.gridHeight;
            camZoom = 1;
            camOffsetX = 0;
            camOffsetY = 0;
            res = Config.initResolution;
            
            grid = new Color[WIDTH, HEIGHT];
            for (int i = 0; i < WIDTH; i++)
            {
                for (int j = 0; j < HEIGHT; j++)
                {
                    grid[i, j] = Color.Black;
                }
            }

            Console.WriteLine("Calculating color palette");
            // Five segments fill 768 + 512 + 256 + 256 + 256 = 2048 entries, each fading channels
            // linearly. Index 0 is white, and the last entry is near black.
            paletteSize = 2048;
            palette = new Color[paletteSize];
            int origin = 0;
            for (int i = 0; i < 3 * 256; i++)
            {
                palette[origin] = new Color(1, 1, 1 - i / 768f);
                origin++;
            }

            for (int i = 0; i < 2 * 256; i++)
            {
                palette[origin] = new Color(1, 1 - i / 512f, 0);
                origin++;
            }
            for (int i = 0; i < 1 * 256; i++)
            {
                palette[origin] = new Color(1, 0, i / 256f);
                origin++;
            }
            for (int i = 0; i < 1 * 256; i++)
            {
                palette[origin] = new Color(1 - i / 256f, i / 256f, 1);
                origin++;
            }
            for (int i = 0; i < 1 * 256; i++)
            {
                palette[origin] = new Color(0, 1 - i / 256f, 1 - i / 256f);
                origin++;
            }
            update = true;

            base.Initialize();

            // Captured after initialization so the first F12 check has a previous state to compare
            // against.
            oldState = Keyboard.GetState();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            Console.WriteLine("Initiating graphics");
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // A single white pixel that Draw tints to colour each grid cell.
            textureWhitePixel = new Texture2D(this.GraphicsDevice, 1, 1);
            textureWhitePixel.SetData(new Color[] { Color.White });

            Console.WriteLine("Initiation complete");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            UpdateInput(); // Handles input

            if (update)
            {
                int ITERATIONS = Config.maxIterations;
                // At zoom 1 the screen width spans 4 units, so x runs from -2 to 2. At 1600
                // pixels, one pixel is 0.0025 units.
                double quadScale = 4.0 / WIDTH;

                for (int y = 0; y < HEIGHT; y += res)
                {
                    for (int x = 0; x < WIDTH; x += res)
                    {
                        // Example: with x = 1200, WIDTH = 1600, offset 0 and zoom 1, c_re = (1200
                        // - 800) * 0.0025 = 1.0.
                        double c_re = (x - WIDTH / 2.0 + camOffsetX) * quadScale * camZoom;
                        double c_im = (y - HEIGHT / 2.0 + camOffsetY) * quadScale * camZoom;
                        double z_re = Config.Z_re;
                        double z_im = Config.Z_im;
                        int escapeIterations;

                        // Counts iterations until |z|² exceeds 4 or the limit is reached. A count
                        // equal to ITERATIONS is drawn black, as a point that never escaped.
                        for (escapeIterations = 0; escapeIterations < ITERATIONS && z_re * z_re + z_im * z_im <= 4; escapeIterations++)
                        {
                            double new_z_re = z_re*z_re - z_im*z_im + c_re;
                            z_im = 2.0 * z_re * z_im + c_im;
                            z_re = new_z_re;
                        }

                        // Fills the res × res block whose top-left corner is (x, y) with this one
                        // result, clipping blocks that overhang the right or bottom edge.
                        for (int resi = 0; resi < res; resi++)
                        {
                            for (int resj = 0; resj < res; resj++)
                            {
                                if (x + resi >= WIDTH)
                                {
                                    break;
                                }
                                if (y + resj >= HEIGHT)
                                {
                                    break;
                                }
                                if (escapeIterations < ITERATIONS)
                                {
                                    // A fast escape gives a high index and a slow escape a low
                                    // one. With 2000 iterations, a count of 500 gives 2048 - 512 =
                                    // 1536, and a count of 0 gives 2048, which is clamped to the
                                    // last entry.
                                    int index = paletteSize - paletteSize * escapeIterations / ITERATIONS;

                                    if (index > paletteSize - 1)
                                    {
                                        index = paletteSize - 1;
                                    }
                                    grid[x + resi, y + resj] = palette[index];
                                }
                                else
                                {
                                    grid[x + resi, y + resj] = Color.Black;
                                }
                            }
                        }

                    }
                    // Rows are visited in steps of res, so only rows that are multiples of both 20
                    // and res print progress. The last row matches only when HEIGHT - 1 is a
                    // multiple of res. The console is cleared each time unless DEBUG keeps the
                    // history.
                    if (y % 20 == 0 || y+1 == HEIGHT)
                    {
                        if (!Config.DEBUG)
                        {
                            System.Console.Clear();
                        }
                        System.Console.WriteLine("1/" + res + ": " + (100 * (y + 1) / HEIGHT) + "%\n" + "Z_re=" + Config.Z_re + ", Z_im=" + Config.Z_im + "\nC_re=" + camOffsetX * quadScale * camZoom + ", C_im=" + camOffsetY * quadScale * camZoom + "\nIterations=" + Config.maxIterations + "\nZoom=" + camZoom);
                    }
                }

                // Halves the block size for the next frame, for example 8, 4, 2, 1, or 6, 3, 1.
                // After the single-pixel pass, rendering stops until a key calls resetZoom.
                if (res > 1)
                {
                    res /= 2;
                }
                else
                {
                    update = false;
                    res = Config.initResolution;
                }
            }
            steps++;

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Redraws the whole grid every frame as one 1 × 1 rectangle per cell, even when no
            // pass ran.
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();

            for (int i = 0; i < WIDTH; i++)
            {
                for (int j = 0; j < HEIGHT; j++)
                {
                    Color col = grid[i, j];
                    spriteBatch.Draw(textureWhitePixel, new Rectangle(i, j, 1, 1), col);
                }
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Every key except F12 is checked with IsKeyDown alone, so holding it repeats the action
        /// each frame. F12 fires only on the press edge, by comparing against oldState.
        /// </summary>
        private void UpdateInput()
        {

            var state = Keyboard.GetState();
            if (state.IsKeyDown(Keys.Add))
            {
                // Dividing camZoom and multiplying the offsets by the same factor keeps the centre
                // point fixed. For example, offset 100 at zoom 1 becomes 110 at about 0.909, and
                // the product is still 100.
                resetZoom();
                camZoom /= Config.camZoomSpeed;
                camOffsetX *= Config.camZoomSpeed;
                camOffsetY *= Config.camZoomSpeed;
            }
            if (state.IsKeyDown(Keys.Subtract))
            {
                resetZoom();
                camZoom *= Config.camZoomSpeed;
                camOffsetX /= Config.camZoomSpeed;
                camOffsetY /= Config.camZoomSpeed;
            }
            if (state.IsKeyDown(Keys.Up))
            {
                resetZoom();
                // A step is camMoveSpeed times the screen width in pixels, applied before zoom
                // scaling. A speed of 0.02 at 1600 pixels moves the view 32 screen pixels at any
                // zoom.
                camOffsetY -= (Config.camMoveSpeed * WIDTH);
            }
            if (state.IsKeyDown(Keys.Down))
            {
                resetZoom();
                camOffsetY += (Config.camMoveSpeed * WIDTH);
            }

            if (state.IsKeyDown(Keys.Left))
            {
                resetZoom();
                camOffsetX -= (Config.camMoveSpeed * WIDTH);
            }
            if (state.IsKeyDown(Keys.Right))
            {
                resetZoom();
                camOffsetX += (Config.camMoveSpeed * WIDTH);
            }

            if (state.IsKeyDown(Keys.Multiply))
            {
                resetZoom();
                Config.maxIterations++;
            }
            if (state.IsKeyDown(Keys.Divide))
            {
                resetZoom();
                // The limit stays at least 1, so the palette index division always has a nonzero
                // divisor.
                if (Config.maxIterations > 1)
                {
                    Config.maxIterations--;
                }
            }

            if (state.IsKeyDown(Keys.Home))
            {
                resetZoom();
                Config.Z_re += Config.Z_d;
                // Snaps a value within one step of zero to exactly 0, so rounding drift from
                // repeated adds cannot leave a tiny residue. The other three starting-z keys do
                // the same.
                if (Math.Abs(Config.Z_re) < Config.Z_d)
                {
                    Config.Z_re = 0.0f;
                }
            }
            if (state.IsKeyDown(Keys.End))
            {
                resetZoom();
                Config.Z_re -= Config.Z_d;
                if (Math.Abs(Config.Z_re) < Config.Z_d)
                {
                    Config.Z_re = 0.0f;
                }
            }
            if (state.IsKeyDown(Keys.PageUp))
            {
                resetZoom();
                Config.Z_im += Config.Z_d;
                if (Math.Abs(Config.Z_im) < Config.Z_d)
                {
                    Config.Z_im = 0.0f;
                }
            }
            if (state.IsKeyDown(Keys.PageDown))
            {
                resetZoom();
                Config.Z_im -= Config.Z_d;
                if (Math.Abs(Config.Z_im) < Config.Z_d)
                {
                    Config.Z_im = 0.0f;
                }
            }

            if (state.IsKeyDown(Keys.F12) && oldState.IsKeyDown(Keys.F12) == false)
            {
                Screenshot();
            }

            oldState = state;
        }

        /// <summary>
        /// Marks the image for redraw and restarts at the coarsest block size, so the following
        /// frames refine again from coarse to fine.
        /// </summary>
        public void resetZoom()
        {
            update = true;
            res =  Config.initResolution;
        }

        public void Screenshot()
        {
            int width = GraphicsDevice.PresentationParameters.BackBufferWidth;
            int height = GraphicsDevice.PresentationParameters.BackBufferHeight;
            // Draws the current grid into the back buffer first, so the read below captures it.
            Draw(new GameTime());

            int[] data = new int[width * height];
            GraphicsDevice.GetBackBufferData(data);

            Texture2D newTexture = new Texture2D(GraphicsDevice, width, height, false, GraphicsDevice.PresentationParameters.BackBufferFormat);
            newTexture.SetData(data);

            DateTime date = DateTime.Now;
            // The name is the local time to the second. A second screenshot within the same second
            // reuses the name, and File.Create overwrites the earlier file.
            string filename = date.ToString("MM-dd-yy HH.mm.ss") + ".png";
            Stream stream = File.Create(filename);
            newTexture.SaveAsPng(stream, width, height);
            stream.Dispose();
            newTexture.Dispose();

            System.Console.WriteLine("Screenshot saved as \"" + filename + "\"");
        }
    }
}
