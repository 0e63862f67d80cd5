/*
 * Builds an endless lattice of blocks around the player out of cube sectors 24 units wide. Each
 * sector registers in the static sectors map and queues its build. One shared Starter coroutine
 * runs the queued builds one at a time, cloning the Constable object for each block and tweening
 * it up from zero scale. Once built, a sector within 9 units of the player creates any missing
 * neighbor in the 3x3x3 around it. A sector more than 72 units away shrinks its blocks and
 * destroys itself.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using Jevil.Tweening;

/// <summary>
/// One cube lattice of blocksPerSide^3 blocks (6^3 = 216) at spacing 4, keyed by its sector in
/// sectors.
/// </summary>
[RegisterTypeInIl2Cpp]
public class TerreHaute : MonoBehaviour
{
	/// <summary>
	/// The template block is shrunk to zero scale, so clones start invisible and grow by tween.
	/// </summary>
	private static GameObject constable;
	public static Dictionary<Vector3Int, TerreHaute> sectors = new Dictionary<Vector3Int, TerreHaute>();
	/// <summary>
	/// Each spawned block is kept here so Destroy can shrink and remove it.
	/// </summary>
	private List<GameObject> children = new List<GameObject>(18);
	private const int blocksPerSide = 6;
	private static string currGen;
	/// <summary>
	/// The queue is shared by all sectors, so only one sector builds at a time.
	/// </summary>
	private static Queue<IEnumerator> starts = new Queue<IEnumerator>();

	private bool built, despawning;
	public Vector3Int sector { get; set; }
	public bool quickGen { get; set; }

	private void Start()
	{
		quickGen = true;

		// Only the first sector to start finds the template and launches the Starter loop, and
		// later ones just enqueue.
		if (constable == null)
		{
			constable = GameObject.Find("Constable");
			constable.transform.localScale = Vector3.zero;


			MelonCoroutines.Start(Starter());
			IEnumerator Starter()
			{
				while (true)
				{
					// An empty queue waits one frame. Otherwise, yielding the build enumerator
					// waits until that build finishes.
					if (starts.Count == 0) yield return null;
					else
					{
						var next = starts.Dequeue();
						yield return next;
						currGen = null;
					}
				}
			}
		}

		// A sector spans blocksPerSide*4 = 24 units, so sector (1,0,0) sits at x = 24.
		transform.position = sector * blocksPerSide * 4;
		// A later sector with the same key replaces the earlier entry.
		sectors[sector] = this;
		starts.Enqueue(_Start());
	}

	private IEnumerator _Start()
	{
		// The object may be destroyed while its build waits in the queue or runs.
		if (this == null) yield break;
		currGen = name;
		foreach (var _x in Enumerable.Range(0, blocksPerSide))
		{
			// With 6 per side the offsets run from -3 to 2, so blocks sit at -12 to 8 in steps of
			// 4.
			var x = _x - blocksPerSide / 2;
			foreach (var _y in Enumerable.Range(0, blocksPerSide))
			{
				var y = _y - blocksPerSide / 2;
				foreach (var _z in Enumerable.Range(0, blocksPerSide))
				{
					if (this == null) yield break;
					var z = _z - blocksPerSide / 2;
					try
					{
						var go = Instantiate(constable);
						go.transform.parent = transform;
						go.transform.position = transform.TransformPoint(x * 4, y * 4, z * 4);
						go.transform.TweenLocalScale(Vector3.one, 0.5f);

						children.Add(go);
					}
					catch { }
					if (!quickGen) yield return null;
				}
				// In quickGen, one frame passes per row of 6 blocks: 36 frames instead of 216.
				if (quickGen) yield return null;
			}
		}
		built = true;
	}

	private IEnumerator Destroy()
	{
		// The despawning flag keeps Update from starting a second Destroy.
		despawning = true;
		ScaleTween lastTween = null;
		for (int i = 0; i < children.Count; i++)
		{
			try
			{
				var b = children[i];
				// One block begins a 0.25s shrink each frame and is destroyed when its shrink
				// ends.
				lastTween = b.transform.TweenLocalScale(Vector3.zero, 0.25f).RunOnFinish(() => { Destroy(b); });
			}
			catch { }
			yield return null;
		}
		try
		{
			// With no children no tween exists, so the sector object is destroyed at once.
			if (lastTween == null) { Destroy(gameObject); yield break; }
			lastTween.RunOnFinish(() => Destroy(gameObject));
		}
		catch { }
	}

	private void OnDestroy()
	{
		// Removing the key lets a neighbor recreate this sector later.
		sectors.Remove(sector);
	}

	private void Update()
	{
		// The position is in local space, so its magnitude is the distance from this sector's
		// center.
		var pos = PositionInSector(Chattanooga.instance.follow);
		var dist = pos.magnitude;
		// 12 * 4 * 1.5 = 72 units.
		if (dist > 12 * 4 * 1.5f && !despawning)
		{
			MelonCoroutines.Start(Destroy());
		}

		// 2 * 4 + 1 = 9 units. Building stays gated until the sector's blocks exist.
		if (built && dist < 2 * 4 + 1)
		{
			MelonCoroutines.Start(CreateNeighbors());
		}
	}

	private IEnumerator CreateNeighbors()
	{
		int[] vals = new int[] { -1, 0, 1 };
		foreach (var X in vals)
		{
			foreach (var Y in vals)
			{
				foreach (var Z in vals)
				{
					var offset = new Vector3Int(X, Y, Z);
					var toCheck = sector + offset;
					// Only missing keys are created. The new object's Start places it and queues
					// its build.
					if (!sectors.ContainsKey(toCheck))
					{
						var sectorObject = new GameObject(toCheck.ToString() + " theres a ghost. in my home. but its better than being alone.");
						var neighbor = sectorObject.AddComponent<TerreHaute>();
						neighbor.sector = toCheck;
					}
					// One offset is checked per frame, so the 27 checks take 27 frames.
					yield return null;
				}
			}
		}
	}

	private Vector3 PositionInSector(Transform target)
	{
		return transform.InverseTransformPoint(target.position);
	}

	public TerreHaute(System.IntPtr intPtr) : base(intPtr) { }
}
