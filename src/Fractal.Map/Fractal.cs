using MelonLoader;

namespace Fractal
{
	/// <summary>
	/// The mod that MelonLoader creates from [MelonInfo]; the map's own components do its work.
	/// </summary>
	public class Fractal : MelonMod
	{
	}
}
