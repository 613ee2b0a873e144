using UnityEngine;

public class Magnet : MonoBehaviour
{
	public GameObject magnetizeParticleFXContainer;
	public ParticleSystem magnetizeParticleFX;

	public void RotateParticleSystem(float angle)
	{
		// Objects without a container have no rotating effect.
		if(magnetizeParticleFXContainer == null){
			return;
		}
		// I don't remember whey I had to do this, but particles were behaving wrong.
		magnetizeParticleFXContainer.transform.rotation = Quaternion.Euler(0, 0, angle);
	}
}
