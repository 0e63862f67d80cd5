using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MelonLoader;
using UnityEngine;
using Xunit;

namespace Fractal.Map.Tests
{
    /// <summary>
    /// The map keeps static state, so its tests stay in this one class and each starts from an
    /// empty game.
    /// </summary>
    public class MapTests : IDisposable
    {
        readonly StringWriter log = new StringWriter();
        readonly GameObject player, light, map;
        readonly Material cubes = new Material(), sky = new Material();

        public MapTests()
        {
            // Reset clears anything an earlier test in the same process left behind before this
            // scene is built.
            Engine.Reset();
            // Debug.Log writes to the console, so the log captures the map's messages.
            Console.SetOut(log);
            new GameObject("Constable");
            light = new GameObject("Light");
            player = new GameObject("Player");
            Jevil.Instances.Player_PhysBody = player;
            map = new GameObject("Fractal");
        }

        public void Dispose()
        {
            Engine.Reset();
        }

        Chattanooga Load()
        {
            // AddComponent sends Awake at once, and LoadMap raises the event synchronously, so the
            // three fields are set between those two calls.
            map.AddComponent<FractalMapLoader>();
            var chattanooga = map.AddComponent<Chattanooga>();
            chattanooga.littyTwoTitty = light.transform;
            chattanooga.mattyBRaps = cubes;
            chattanooga.skyDoesMinecraft = sky;
            CustomMaps.CustomMaps.LoadMap("Fractal");
            return chattanooga;
        }

        static Transform[] Children(Transform parent)
        {
            return Enumerable.Range(0, parent.childCount).Select(parent.GetChild).ToArray();
        }

        static int Steps(int frames)
        {
            // Steps returns the frame count so that callers can add it to a running total.
            for (int i = 0; i < frames; i++) Engine.Step();
            return frames;
        }

        [Fact]
        public void MelonLoaderFindsTheModAndTheLoaderListensForMaps()
        {
            var info = typeof(Chattanooga).Assembly.GetCustomAttribute<MelonInfoAttribute>();

            Assert.Equal((typeof(Fractal), "Fractal", "1.0.0", "galritix"), (info.SystemType, info.Name, info.Version, info.Author));
            Assert.IsAssignableFrom<MelonMod>(Activator.CreateInstance(info.SystemType));
            map.AddComponent<FractalMapLoader>();
            new GameObject("second").AddComponent<FractalMapLoader>();
            // Two loaders receive one load event; this test only requires that nothing throws.
            CustomMaps.CustomMaps.LoadMap("Fractal");
        }

        [Fact]
        public void MapStartClearsGravityMovesTheLightLoadsTexturesAndSeedsTheOrigin()
        {
            // UserDataDirectory is under the working directory, and the finally block deletes it.
            string folder = Path.Combine(MelonUtils.UserDataDirectory, "ann arbor");
            Directory.CreateDirectory(folder);
            // A PNG's signature and the start of its header chunk, 64 by 32 pixels.
            File.WriteAllBytes(Path.Combine(folder, "swag messiah.png"), Convert.FromHexString("89504E470D0A1A0A0000000D494844520000004000000020080600000000000000"));
            // The second picture is deleted so the missing-file message is logged.
            File.Delete(Path.Combine(folder, "i am going to buy 10000 smoke detectors do not ask me why.png"));
            var skyTexture = new Texture2D(1, 1);
            sky.mainTexture = skyTexture;
            light.transform.position = new Vector3(5, 5, 5);
            try
            {
                Load();
                // Gravity is already zero after the event, before any frame has run.
                Assert.Equal(Vector3.zero, Physics.gravity);

                Steps(2);
                Assert.Same(player.transform, light.transform.parent);
                player.transform.position = new Vector3(1, 2, 3);
                // The light keeps its world position (5, 5, 5) when it is parented to the player
                // at the origin, so moving the player by (1, 2, 3) moves the light to (6, 7, 8).
                Assert.Equal(new Vector3(6, 7, 8), light.transform.position);
                Assert.Equal(3072, light.GetComponent<ValveRealtimeLight>().m_shadowResolution);
                Assert.Equal((64, 32), (cubes.mainTexture.width, cubes.mainTexture.height));
                Assert.Same(skyTexture, sky.mainTexture);
                // The file name and the message run together with no space, and the assert matches
                // that exact text.
                Assert.Contains("i am going to buy 10000 smoke detectors do not ask me why.pngdoesnt exist!", log.ToString());
                Assert.Null(Chattanooga.LoadPNG(Path.Combine(folder, "none.png")));
                Assert.Equal(Vector3.zero, TerreHaute.sectors[Vector3Int.zero].transform.position);
            }
            finally
            {
                Directory.Delete(MelonUtils.UserDataDirectory, true);
            }

            UnityEngine.Object.Destroy(map);
            // Destroying the map puts back the default gravity.
            Assert.Equal(new Vector3(0, -9.81f, 0), Physics.gravity);
        }

        [Fact]
        public void LatticeGrowsOneSectorAtATimeAndDropsFarSectors()
        {
            Load();
            Steps(2);
            var seed = TerreHaute.sectors[Vector3Int.zero].transform;

            // The player stands at the seed's centre, yet no neighbour comes before it is finished.
            int frames = 0;
            while (seed.childCount < 216) frames += Steps(1);
            // The frames are counted after the two initial steps: the seed's 216 cubes (6 × 6 × 6)
            // take 36 frames.
            Assert.Equal(36, frames);
            Assert.Single(TerreHaute.sectors);
            // The offsets are -12, -8, -4, 0, 4 and 8, so the cubes are 4 apart and not centred on
            // zero.
            var offsets = Enumerable.Range(-3, 6).Select(i => i * 4f).ToArray();
            var expected = from x in offsets from y in offsets from z in offsets select new Vector3(x, y, z);
            // Both sides are sorted by their text, so the order in which children were added does
            // not matter.
            Assert.Equal(expected.OrderBy(v => v.ToString()), Children(seed).Select(c => c.position).OrderBy(v => v.ToString()));

            // Each neighbour then builds only after the one before it is done.
            while (TerreHaute.sectors.Count < 27 || TerreHaute.sectors.Values.Any(s => s.transform.childCount < 216))
            {
                frames += Steps(1);
                // At most one sector is partly built at any moment.
                Assert.True(TerreHaute.sectors.Values.Count(s => s.transform.childCount % 216 != 0) <= 1);
            }
            var around = new[] { -1, 0, 1 };
            // The finished lattice is the 27 sectors of the 3 × 3 × 3 block around the origin.
            Assert.True((from x in around from y in around from z in around select new Vector3Int(x, y, z)).ToHashSet().SetEquals(TerreHaute.sectors.Keys));
            Assert.All(Children(seed), c => Assert.Equal(Vector3.one, c.localScale));

            player.transform.position = new Vector3(0, 0, 200);
            Steps(100);
            // After 100 frames far away, the seed's cubes are shrinking; 200 more frames remove
            // every sector and every cube.
            Assert.Contains(Children(seed), c => c.localScale.x < 1);
            Steps(200);
            Assert.Empty(TerreHaute.sectors);
            Assert.Equal(0, seed.childCount);
        }

        [Fact]
        public void SectorsStillWaitingToBuildAreRemovedWhenThePlayerLeaves()
        {
            Load();
            Steps(2);
            var seed = TerreHaute.sectors[Vector3Int.zero].transform;
            while (seed.childCount < 216) Steps(1);
            Steps(5);
            // Five frames after the seed is finished, at least one neighbour exists but has no
            // cubes yet.
            Assert.Contains(TerreHaute.sectors.Values, s => s.transform.childCount == 0);

            player.transform.position = new Vector3(0, 0, 200);
            Steps(300);
            Assert.Empty(TerreHaute.sectors);
            // The stub's Instantiate names copies of the Constable object "Constable(Clone)", and
            // none may remain once the sectors are gone.
            Assert.Null(GameObject.Find("Constable(Clone)"));
        }
    }
}
