/*
 * Runs an electric floor tile whose on/off state is kept in its object name. Toggle flips that
 * state and swaps the grid sprite after a short flicker. Trigger shows the electrocute effect and
 * toggles the tile 1.5 seconds later. A snapshot restore rereads the name and cancels any pending
 * invoke.
 */
using UnityEngine;

public class ElectricTile : MonoBehaviour
{
	public ParticleSystem activeFX;
	public ParticleSystem electrocuteFX;

	private bool mIsActivated;
	private bool mIsFlickering;
	private double mFlickerDelay;
	/// <summary>
	/// Set by Trigger and cleared only on snapshot restore, so after a trigger, plain Toggle calls
	/// return early.
	/// </summary>
	private bool mWasTriggered;

	private void Start()
	{
		GetComponent<Snapshottable>().snapshotRestored += OnSnapshotRestored;
		OnSnapshotRestored();
	}
	
	private void OnDestroy(){
		GetComponent<Snapshottable>().snapshotRestored -= OnSnapshotRestored;
	}

	private void OnSnapshotRestored(){
		mIsActivated = name.EndsWith("on");
		mIsFlickering = false;
		mWasTriggered = false;
		CancelInvoke();
	}
	
	private void Update()
	{
		activeFX.gameObject.SetActive(mIsActivated && !mWasTriggered && !mIsFlickering);
		electrocuteFX.gameObject.SetActive(mIsActivated && mWasTriggered);
		
		if(mIsFlickering){
			if(mFlickerDelay > 0){
				mFlickerDelay -= Time.deltaTime;
			} else {
				mIsFlickering = false;
				string imageName = mIsActivated ? "Special_ElectricTile_Grid_Active" : "Special_ElectricTile_Grid_Inactive";
				GetComponent<SpriteRenderer>().sprite = EMPlatformSpecificDataManager.instance.SpriteWithName(imageName);
			}
		}
	}

	public void Toggle(bool allowWhileTriggered = false)
	{
		if(!allowWhileTriggered && mWasTriggered){
			return;
		}
		
		CancelInvoke();
		
		name = mIsActivated ? name.Replace("on", "off") : name.Replace("off", "on");
		
		// Shows the old state's sprite; once mIsActivated flips, Update swaps in the new one when
		// the flicker ends.
		string imageName = mIsActivated ? "Special_ElectricTile_Grid_Active" : "Special_ElectricTile_Grid_Inactive";
		GetComponent<SpriteRenderer>().sprite = EMPlatformSpecificDataManager.instance.SpriteWithName(imageName);
		
		mIsActivated = !mIsActivated;
		
		Flicker();
	}
	
	private void ToggleOffWhenTriggered(){
		Toggle(true);
	}
	
	private void Flicker()
	{
		mIsFlickering = true;
		mFlickerDelay = Random.Range(0.1f, 0.5f);
		float speedMultiplier = Mathf.Max(2f, PlayerPrefs.GetFloat("speedMultiplier"));
		// The divisor is at least 2: a 0.4 s roll gives 0.2 s, or 0.1 s with a stored multiplier
		// of 4.
		mFlickerDelay /= speedMultiplier;
	}

	public void Trigger()
	{
		mWasTriggered = true;
		Invoke("ToggleOffWhenTriggered", 1.5f);
	}
}
