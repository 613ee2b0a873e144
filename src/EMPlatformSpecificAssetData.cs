/*
 * Serves sprites by name from an inspector-filled array, building a name-to-sprite map on the
 * first lookup and returning null for any name not in it.
 */
using UnityEngine;
using System.Collections.Generic;

public class EMPlatformSpecificAssetData : MonoBehaviour {
	public Sprite[] assets;
	private Dictionary<string, Sprite> mAssetMap;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public Sprite SpriteWithName(string name) {
		if (mAssetMap == null) {
			ConstructAssetMap();
		}

		if (!mAssetMap.ContainsKey(name)) {
			return null;
		}

		return mAssetMap[name];
	}

	private void ConstructAssetMap() {
		mAssetMap = new Dictionary<string, Sprite>();
		foreach(Sprite asset in assets) {
			// A later sprite with the same name overwrites an earlier one.
			mAssetMap[asset.name] = asset;
		}
	}
}
