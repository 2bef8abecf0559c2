/*
 * Adds a child "Glow" object centred on a nation, carrying only a pulse flag.
 */
using UnityEngine;

public class Glow : MonoBehaviour
{
	public bool pulse;

	public static GameObject CreateGlowFor(Nation nation, bool pulse = false)
	{
		GameObject go = new GameObject("Glow");
		go.AddComponent<Glow>().pulse = pulse;
		go.transform.parent = nation.transform;
		go.transform.localPosition = Vector3.zero;
		return go;
	}
}
