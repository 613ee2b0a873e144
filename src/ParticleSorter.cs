using UnityEngine;

[ExecuteInEditMode]
public class ParticleSorter : MonoBehaviour 
{
	// Use this for initialization
	void Start() 
	{
		// ExecuteInEditMode makes this run in the editor too, so the layer is applied there as
		// well.
		this.GetComponent<ParticleSystem>().renderer.sortingLayerName = "Particles";
	}
	
	// Update is called once per frame
	void Update() 
	{
		
	}
}
