// Stand-in for MelonLoader, the mod loader that loads the map mod into the game: only the members
// the mod and its host call. Coroutines are stepped once a frame by UnityEngine.Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelonLoader
{
	public abstract class MelonMod { }

	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class MelonInfoAttribute : Attribute
	{
		public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
		{
			SystemType = type;
			Name = name;
			Version = version;
			Author = author;
		}

		public Type SystemType { get; }
		public string Name { get; }
		public string Version { get; }
		public string Author { get; }
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class MelonGameAttribute : Attribute
	{
		public MelonGameAttribute(string developer = null, string name = null) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class RegisterTypeInIl2CppAttribute : Attribute { }

	public static class MelonUtils
	{
		/// <summary>The UserData folder of the game's folder, which the game is started from.</summary>
		public static string UserDataDirectory { get; } = Path.Combine(Directory.GetCurrentDirectory(), "UserData");
	}

	public static class MelonCoroutines
	{
		// Each coroutine is a stack: a yielded IEnumerator runs to its end before its caller goes on.
		internal static readonly List<Stack<IEnumerator>> running = new List<Stack<IEnumerator>>();

		/// <summary>Runs the routine up to its first yield now, then one step a frame.</summary>
		public static object Start(IEnumerator routine)
		{
			var stack = new Stack<IEnumerator>();
			stack.Push(routine);
			if (Advance(stack)) running.Add(stack);
			return routine;
		}

		internal static void Step()
		{
			foreach (var stack in running.ToList())
				if (!Advance(stack)) running.Remove(stack);
		}

		private static bool Advance(Stack<IEnumerator> stack)
		{
			while (stack.Count > 0)
			{
				var top = stack.Peek();
				if (!top.MoveNext()) stack.Pop();
				else if (top.Current is IEnumerator nested) stack.Push(nested);
				else return true;
			}
			return false;
		}
	}
}
