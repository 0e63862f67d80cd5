using MelonLoader;
using HarmonyLib;
using CustomMaps;
using UnityEngine;


[assembly: MelonInfo(typeof(Fractal.Fractal), Fractal.BuildInfo.Name, Fractal.BuildInfo.Version, Fractal.BuildInfo.Author, Fractal.BuildInfo.DownloadLink)]
[assembly: MelonGame(null, null)]
namespace Fractal
{
	/// <summary>
	/// Metadata passed to MelonInfo; Name and Version must be set, others may be null.
	/// </summary>
	public static class BuildInfo
	{
		public const string Name = "Fractal"; // Name of the Mod.  (MUST BE SET)
		public const string Author = "galritix"; // Author of the Mod.  (Set as null if none)
		public const string Company = null; // Company that made the Mod.  (Set as null if none)
		public const string Version = "1.0.0"; // Version of the Mod.  (MUST BE SET)
		public const string DownloadLink = null; // Download Link for the Mod.  (Set as null if none)
	}
}
