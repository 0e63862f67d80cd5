// Stand-in for CustomMaps, the mod that loads custom maps into the game: only its map-load event.
using System;

namespace CustomMaps
{
	public static class CustomMaps
	{
		public static event Action<string> OnCustomMapLoad;

		/// <summary>Raises OnCustomMapLoad with the map's name, as CustomMaps does once a map is loaded.</summary>
		public static void LoadMap(string name) => OnCustomMapLoad?.Invoke(name);
	}
}
