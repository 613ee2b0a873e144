/*
 * Shows one of three glass children according to the object's name, and plays the shatter effects
 * and a sound on crack or break. Break renames the tile TILE_hole, a name ending in hole, which
 * Fallable.ShouldFall looks for.
 */
using UnityEngine;

public class GlassTile : MonoBehaviour {

	public GameObject glass;
	public GameObject glassCracked;
	public GameObject glassBroken;
	public ParticleSystem shatterEffect;
	
	void Awake()
	{
		MatchImagesToName();
	}
	
	void MatchImagesToName()
	{	
		// A name matching none of the three leaves the children as they are.
		if(name.Equals("TILE_glass")){
			glass.SetActive(true);
			glassCracked.SetActive(false);
			glassBroken.SetActive(false);
		}
		
		if(name.Equals("TILE_glasscracked")){
			glass.SetActive(false);
			glassCracked.SetActive(true);
			glassBroken.SetActive(false);
		}
		
		if(name.Equals("TILE_hole")){
			glass.SetActive(false);
			glassCracked.SetActive(false);
			glassBroken.SetActive(true);
		}
	}
	
	public void Crack()
	{
		name = "TILE_glasscracked";
		MatchImagesToName();
		
		shatterEffect.gameObject.SetActive(true);
		// Stop then Play restarts the system before two bursts of 32 particles, one here and one
		// from its first child.
		shatterEffect.Stop();
		shatterEffect.Play();
		shatterEffect.Emit(32);
		
		ParticleSystem headbutt = shatterEffect.transform.GetChild(0).particleSystem;
		headbutt.Emit(32);
		
		SoundManager.mainSoundManager.PostEvent("playGlassCrack");
	}
	
	public void Break(){
		name = "TILE_hole";
		MatchImagesToName();
		shatterEffect.gameObject.SetActive(true);
		shatterEffect.Stop();
		shatterEffect.Play();
		shatterEffect.Emit(32);
		
		ParticleSystem headbutt = shatterEffect.transform.GetChild(0).particleSystem;
		headbutt.Emit(32);
		
		SoundManager.mainSoundManager.PostEvent("playGlassBreak");
	}
}
