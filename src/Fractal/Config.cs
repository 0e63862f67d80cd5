/*
 * Holds the program's settings as static fields with built-in defaults, and LoadFile replaces them
 * from the application's appSettings, logging each value to the console. Game calls LoadFile in
 * its constructor before it reads the size and fullscreen values. While running, Game reads and
 * changes maxIterations, Z_re and Z_im.
 */
using System;
using System.Configuration;
using System.Linq;

namespace Fractal
{
    class Config
    {
        /// <summary>
        /// These defaults stay in effect only until LoadFile runs, which overwrites every field
        /// here except random.
        /// </summary>
        public static bool DEBUG = false;
        public static Random random = new Random();
        public static int gridWidth = 1600;
        public static int gridHeight = 900;
        public static int initResolution = 8;
        public static bool fullscreen = false;
        public static int maxIterations = 2000;
        public static double camMoveSpeed = 0.02;
        public static double camZoomSpeed = 1.1;
        /// <summary>
        /// Z_re and Z_im are the starting value of z in the escape-time loop. Z_d is how far one
        /// frame of a held key moves either of them.
        /// </summary>
        public static double Z_re = 0.0f;
        public static double Z_im = 0.0f;
        public static double Z_d = 0.01;

        public static void LoadFile()
        {
            Console.WriteLine("Loading settings from file: Initiated");
            // Each key must be present and well formed, or the Parse call fails. Fields assigned
            // before the failing key keep their loaded values. Doubles are parsed with the current
            // culture.
            DEBUG = bool.Parse(ConfigurationManager.AppSettings["Debug"]);
            if (DEBUG)
            {
                Console.WriteLine("Debug mode is on");
            }
            else
            {
                Console.WriteLine("Debug mode is off");
            }

            gridWidth = int.Parse(ConfigurationManager.AppSettings["ResolutionWidth"]);
            Console.WriteLine("Loaded: ResolutionWidth=" + gridWidth);

            gridHeight = int.Parse(ConfigurationManager.AppSettings["ResolutionHeight"]);
            Console.WriteLine("Loaded: ResolutionHeight=" + gridHeight);

            initResolution = int.Parse(ConfigurationManager.AppSettings["ResolutionInitFraction"]);
            Console.WriteLine("Loaded: ResolutionInitFraction=" + initResolution);

            fullscreen = bool.Parse(ConfigurationManager.AppSettings["Fullscreen"]);
            Console.WriteLine("Loaded: Fullscreen=" + fullscreen);

            maxIterations = int.Parse(ConfigurationManager.AppSettings["MaxIterations"]);
            Console.WriteLine("Loaded: MaxIterations=" + maxIterations);

            camMoveSpeed = double.Parse(ConfigurationManager.AppSettings["CameraMoveSpeed"]);
            Console.WriteLine("Loaded: CameraMoveSpeed=" + camMoveSpeed);

            camZoomSpeed = double.Parse(ConfigurationManager.AppSettings["CameraZoomSpeed"]);
            Console.WriteLine("Loaded: CameraZoomSpeed=" + camZoomSpeed);

            Z_re = double.Parse(ConfigurationManager.AppSettings["Z_re"]);
            Console.WriteLine("Loaded: Z_re=" + Z_re);

            Z_im = double.Parse(ConfigurationManager.AppSettings["Z_im"]);
            Console.WriteLine("Loaded: Z_im=" + Z_im);

            Z_d = double.Parse(ConfigurationManager.AppSettings["Z_d"]);
            Console.WriteLine("Loaded: Z_d=" + Z_d);

            Console.WriteLine("Loading settings from file: Successful!");
        }
    }
}
