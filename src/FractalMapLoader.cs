/*
 * Its static constructor runs once, on first use of the type, applies all Harmony patches in the
 * assembly, and subscribes an empty map-load handler.
 */
using System;
using HarmonyLib;
using UnityEngine;
using CustomMaps;
using Fractal;
using MelonLoader;

[RegisterTypeInIl2Cpp]
public class FractalMapLoader : MonoBehaviour
{
	static FractalMapLoader()
	{
		var harmony = new Harmony("galritix.map.Fractal");
		harmony.PatchAll();

		CustomMaps.CustomMaps.OnCustomMapLoad += (str) =>
		{

		};
	}

	public FractalMapLoader(IntPtr ptr) : base(ptr) { }
}
