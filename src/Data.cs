/*
 * Keeps a Hashtable on a GameObject that survives scene loads.
 */
using UnityEngine;
using System.Collections;

public class Data : MonoBehaviour {

	public Hashtable ht;
	
	void Awake () {
		DontDestroyOnLoad (gameObject);	
		
	}
}
