// Stand-in for the game's realtime light component: only the shadow resolution the map sets.
using System;
using UnityEngine;

public class ValveRealtimeLight : MonoBehaviour
{
	public int m_shadowResolution;

	public ValveRealtimeLight(IntPtr ptr) : base(ptr) { }
}
