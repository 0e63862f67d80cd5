/*
 * Sets up a zero-gravity scene that follows the player's physics body. Awake clears gravity and
 * OnDestroy restores a downward 9.81. Start records this object as the static instance, parents
 * littyTwoTitty under the player body, and gives it a realtime light. It then loads two PNGs from
 * the user data folder into the two materials and spawns the origin TerreHaute sector. Sectors
 * read instance.follow in every Update, so Start must run before any sector exists.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Jevil.Tweening;
using MelonLoader;

[RegisterTypeInIl2Cpp]
public class Chattanooga : MonoBehaviour
{
	/// <summary>
	/// The paths are built once, when the class loads, under MelonLoader's user data directory.
	/// </summary>
	private static string textureFolder = Path.Combine(MelonUtils.UserDataDirectory, "ann arbor");
	private static string mattyBRapsTexturePath = Path.Combine(textureFolder, "swag messiah.png");
	private static string skyDoesMinecraftTexturePath = Path.Combine(textureFolder, "i am going to buy 10000 smoke detectors do not ask me why.png");

	public static Chattanooga instance { get; private set; }

	public Transform follow { get; private set; }
	private Vector3 lastPos;
	private TerreHaute seedSector;

	public Transform littyTwoTitty;
	public Material mattyBRaps, skyDoesMinecraft;


	private void Awake()
	{
		Physics.gravity = Vector3.zero;
	}

	private void Start()
	{
		instance = this;

		follow = Jevil.Instances.Player_PhysBody.transform;
		// Once parented, the light-carrying object moves with the player.
		littyTwoTitty.transform.parent = follow;
		AddLight();
		GetTextures();

		lastPos = follow.position;

		seedSector = new GameObject("Legalize nuclear bombs.").AddComponent<TerreHaute>();
		seedSector.sector = Vector3Int.zero;
		// TerreHaute.Start sets quickGen to true again in any case.
		seedSector.quickGen = true;
	}

	private void Update()
	{
		lastPos = follow.position;
	}

	private void OnDestroy()
	{
		Physics.gravity = new Vector3(0, -9.81f, 0);
	}

	private void AddLight()
	{
		var lit = littyTwoTitty.gameObject.AddComponent<ValveRealtimeLight>();
		lit.m_shadowResolution = 3072;
	}

	private void GetTextures()
	{
		var mattyBRapsTexture = LoadPNG(mattyBRapsTexturePath);
		var skyDoesMinecraftTexture = LoadPNG(skyDoesMinecraftTexturePath);
		// LoadPNG returns null for a missing file, which leaves the material's current texture in
		// place.
		if (mattyBRapsTexture != null) mattyBRaps.mainTexture = mattyBRapsTexture;
		if (skyDoesMinecraftTexture != null) skyDoesMinecraft.mainTexture = skyDoesMinecraftTexture;

		// Writes each texture property name of this material to the log.
		foreach (var item in skyDoesMinecraft.GetTexturePropertyNames()) { Debug.Log(item); }
	}

	public static Texture2D LoadPNG(string filePath)
	{
		"https://answers.unity.com/questions/432655/loading-texture-file-from-pngjpg-file-on-disk.html".ToString();
		Texture2D tex = null;

		if (File.Exists(filePath))
		{
			byte[] fileData = File.ReadAllBytes(filePath);
			// LoadImage resizes the texture to the image's own dimensions, so the starting 2x2
			// size does not matter.
			tex = new Texture2D(2, 2);
			ImageConversion.LoadImage(tex, fileData);
			Debug.Log("Loaded " + Path.GetFileName(filePath));
		}
		else Debug.Log(Path.GetFileName(filePath) + "doesnt exist!");

		return tex;
	}

	public Chattanooga(IntPtr intPtr) : base(intPtr) { }
}
