/*
 * Gives one static access point to platform-specific sprites: the first SpriteWithName call loads
 * a prefab from Resources chosen by screen size, parents an instance under this object and passes
 * every lookup to its EMPlatformSpecificAssetData.
 */
using UnityEngine;

public class EMPlatformSpecificDataManager : MonoBehaviour {
	private static EMPlatformSpecificDataManager mInstance;
	
	private EMPlatformSpecificAssetData mPlatformSpecificAssetData;
	private bool mAssetsLoaded;

	public static EMPlatformSpecificDataManager instance {
		get { return mInstance; }
	}

	void Awake() {
		mInstance = this;
	}

	private void LoadAssets() {
		// The flag is set before loading, so later calls do not repeat the load.
		mAssetsLoaded = true;

		// AssetSize gives 1 or 2, so the resource name ends in 1x or 2x; for example, a 1136x640
		// screen has a longest side over 480 and gives 2.
		string assetBundleSize = "" + AssetSize() + "x";
		GameObject assetGameObject = (GameObject)Resources.Load("PlatformSpecificAssets" + assetBundleSize);
		if(assetGameObject == null) {
			Debug.Log("Not loaded");
		}
	
		GameObject initialized = (GameObject)Instantiate(assetGameObject);
		initialized.transform.parent = transform;
		mPlatformSpecificAssetData = initialized.GetComponent<EMPlatformSpecificAssetData>();

	}

	// General utility method to determine what size asset bundle we should load when using EMPlatformSpecificDataManager
	public int AssetSize() {
		float size = Mathf.Max(Screen.width, Screen.height);
		if(size > 480) {
			return 2;
		} else {
			return 1;
		}
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	void OnDisable() {
	}

	public Sprite SpriteWithName(string name) {
		if(!mAssetsLoaded) {
			LoadAssets();
		}
		return mPlatformSpecificAssetData.SpriteWithName(name);
	}
}
