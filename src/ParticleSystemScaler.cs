using UnityEngine;

public class ParticleSystemScaler : MonoBehaviour 
{
	public float scale;
	
	// Use this for initialization
	void Start() 
	{
		ParticleSystem ps = this.GetComponent<ParticleSystem>();
		// Speed and size are multiplied once at start; a scale of 0 zeroes both, and changing
		// scale later has no effect.
		ps.startSpeed *= this.scale;
		ps.startSize *= this.scale;
	}
	
	// Update is called once per frame
	void Update() 
	{
		
	}
}
