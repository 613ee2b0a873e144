/*
 * Keeps its GameObject alive across scene loads once Start runs.
 */
using UnityEngine;


public class EMPersists : MonoBehaviour {
	
	void Start () {
	
		DontDestroyOnLoad(gameObject);
	}
	
	void Update () {
	
	}
}
