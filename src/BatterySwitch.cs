/*
 * Turns this battery slot to its active art. It then turns on the force field of each sprite under
 * the same parent whose name ends in "hole", shows its first child and plays a sound.
 */
using UnityEngine;

public class BatterySwitch : MonoBehaviour
{
    public void Activate()
    {
        var sr = GetComponent<SpriteRenderer>();
        sr.name = "Special_PuckBattery_Hole_Active";
        sr.sprite = EMPlatformSpecificDataManager.instance.SpriteWithName("Special_PuckBattery_Hole_Active");
        foreach(SpriteRenderer hole in transform.parent.GetComponentsInChildren<SpriteRenderer>())
        {
            if(hole.name.EndsWith("hole"))
            {
                hole.GetComponent<Hole>().forceField.SetActive(true);
                // The new name no longer ends in "hole", so later activations skip this tile.
                hole.name = "TILE_forcefield";
            }
        }
        
        transform.GetChild(0).gameObject.SetActive(true);
        SoundManager.mainSoundManager.PostEvent("playPuckSlot");
    }
}
