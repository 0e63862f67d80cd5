// Plays the host's part for the map mod: loads it as MelonLoader would, lays out the map's scene
// on the stand-ins in stubs/, then steps frames while the player flies through the lattice.
using System;
using System.Linq;
using System.Reflection;
using MelonLoader;
using UnityEngine;

var info = Assembly.Load("Fractal.Map").GetCustomAttribute<MelonInfoAttribute>();
var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
Console.WriteLine($"Loaded {info.Name} {info.Version} by {info.Author}: {mod.GetType().FullName}");

// What the map's scene holds.
new GameObject("Constable");
var light = new GameObject("Light");
var player = new GameObject("Player");
Jevil.Instances.Player_PhysBody = player;
var cubes = new Material { name = "cubes" };
var sky = new Material { name = "sky" };

var map = new GameObject("Fractal");
map.AddComponent<FractalMapLoader>();
var chattanooga = map.AddComponent<Chattanooga>();
chattanooga.littyTwoTitty = light.transform;
chattanooga.mattyBRaps = cubes;
chattanooga.skyDoesMinecraft = sky;
CustomMaps.CustomMaps.LoadMap("Fractal");
Console.WriteLine($"Map loaded, gravity {Physics.gravity}");

Engine.Step();
Console.WriteLine($"Light parent: {light.transform.parent.name}, shadow resolution {light.GetComponent<ValveRealtimeLight>().m_shadowResolution}");
foreach (var material in new[] { cubes, sky })
	Console.WriteLine($"Material {material.name}: " + (material.mainTexture == null ? "no texture" : $"{material.mainTexture.width}x{material.mainTexture.height} texture"));

// Waits at the seed sector while it and its neighbours grow, then flies along x.
for (int frame = 1; frame <= 3000; frame++)
{
	if (frame > 1000) player.transform.position += new Vector3(0.05f, 0, 0);
	Engine.Step();
	if (frame % 250 == 0)
		Console.WriteLine($"Frame {frame}: player at {player.transform.position}, {TerreHaute.sectors.Count} sectors, {TerreHaute.sectors.Values.Sum(s => s.transform.childCount)} cubes, x from {TerreHaute.sectors.Keys.Min(k => k.x)} to {TerreHaute.sectors.Keys.Max(k => k.x)}");
}

UnityEngine.Object.Destroy(map);
Console.WriteLine($"Map unloaded, gravity {Physics.gravity}");
