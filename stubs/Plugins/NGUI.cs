// Stand-in for NGUI (the Unity UI plug-in), 3.x: the widgets (labels, sprites, panels, atlases,
// grids, inputs), the UI root and camera, NGUITools and Localization, with the members the game
// calls and the fields its views set. Nothing is drawn: a widget keeps its colour, size, text or
// sprite name for whoever looks (the player's dump, the tests).
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;

	public override float alpha
	{
		get { return color.a; }
		set { color = new Color(color.r, color.g, color.b, value); }
	}
}

public class UILabel : UIWidget
{
	[SerializeField]
	private string mText = "";

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}
}

public class UISprite : UIWidget
{
	[SerializeField]
	private string mSpriteName;

	public UIAtlas atlas;

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}
}

/// <summary>
/// A panel draws its widgets; a higher depth is drawn in front of the other panels.
/// </summary>
public class UIPanel : UIRect
{
	public int depth;

	[SerializeField]
	private float mAlpha = 1f;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}
}

public class UIAtlas : MonoBehaviour
{
	/// <summary>
	/// The atlas that sprites of this one are taken from instead (swapped for the screen's
	/// resolution).
	/// </summary>
	public UIAtlas replacement;
}

/// <summary>
/// Lays its active children out in rows of maxPerLine cells (one row when 0), in child order, from
/// the top left: x grows by cellWidth, y falls by cellHeight.
/// </summary>
public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine;

	private void Start()
	{
		Reposition();
	}

	public void Reposition()
	{
		int x = 0, y = 0;
		foreach (Transform child in transform)
		{
			if (child == null || !child.gameObject.activeSelf) continue;
			child.localPosition = new Vector3(cellWidth * x, 0f - cellHeight * y, child.localPosition.z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				y++;
			}
		}
	}
}

/// <summary>
/// A text field: its value is shown on its label; one input at a time has the keyboard.
/// </summary>
public class UIInput : MonoBehaviour
{
	private static UIInput sSelection;

	public UILabel label;

	[SerializeField]
	private string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			mValue = value ?? "";
			UILabel shown = label != null ? label : GetComponentInChildren<UILabel>();
			if (shown != null) shown.text = mValue;
		}
	}

	public bool isSelected
	{
		get { return sSelection != null && sSelection == this; }
		set
		{
			if (value) sSelection = this;
			else if (sSelection == this) sSelection = null;
		}
	}

	private void OnDisable()
	{
		if (sSelection == this) sSelection = null;
	}
}

public class UIRoot : MonoBehaviour
{
	/// <summary>
	/// The enabled roots, in the order they were enabled.
	/// </summary>
	public static List<UIRoot> list = new List<UIRoot>();

	public int manualHeight = 640;

	/// <summary>
	/// The height of the screen in UI units.
	/// </summary>
	public int activeHeight { get { return manualHeight; } }

	private void OnEnable()
	{
		list.Add(this);
	}

	private void OnDisable()
	{
		list.Remove(this);
	}
}

/// <summary>
/// Marks the camera that draws the UI and takes its touches.
/// </summary>
public class UICamera : MonoBehaviour
{
	private static readonly List<UICamera> sList = new List<UICamera>();

	/// <summary>
	/// The camera of the first enabled UICamera, else the main camera.
	/// </summary>
	public static Camera mainCamera
	{
		get
		{
			foreach (UICamera ui in sList)
			{
				if (ui == null || !ui.isActiveAndEnabled) continue;
				Camera cam = ui.GetComponent<Camera>();
				if (cam != null) return cam;
			}
			return Camera.main;
		}
	}

	private void OnEnable()
	{
		sList.Add(this);
	}

	private void OnDisable()
	{
		sList.Remove(this);
	}
}

public class UIButtonScale : MonoBehaviour
{
	/// <summary>
	/// The scale every pressed button takes (a local addition to NGUI).
	/// </summary>
	public static float globalPressedSizeOverride = 1f;
}

/// <summary>
/// A button: when pressed (OnClick) it sends functionName to target (its own object if unset),
/// with the button as the argument.
/// </summary>
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		GameObject receiver = target != null ? target : gameObject;
		receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>
/// Sets the label on its object to the localized text of key.
/// </summary>
public class UILocalize : MonoBehaviour
{
	public string key;

	void Start()
	{
		GetComponent<UILabel>().text = Localization.Get(key);
	}
}

public static class NGUITools
{
	/// <summary>
	/// An instance of the prefab as the last child of parent, at its origin with no rotation and
	/// scale one, on the parent's layer.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>
	/// Puts the object in front of the rest of its UI: last among its parent's children, and its
	/// panel, if it has one, above every other panel of the tree.
	/// </summary>
	public static void BringForward(GameObject go)
	{
		if (go == null) return;
		Transform t = go.transform;
		Transform parent = t.parent;
		if (parent != null && parent.GetChild(parent.childCount - 1) != t)
		{
			t.SetParent(null, false);
			t.SetParent(parent, false);
		}
		UIPanel panel = go.GetComponent<UIPanel>();
		if (panel == null) return;
		int highest = int.MinValue;
		foreach (UIPanel other in t.root.GetComponentsInChildren<UIPanel>(true))
		{
			if (other != panel && !other.transform.IsChildOf(t)) highest = Math.Max(highest, other.depth);
		}
		if (highest != int.MinValue && panel.depth <= highest) panel.depth = highest + 1;
	}
}

/// <summary>
/// The interface texts of one language, from a text asset of lines "KEY = text".
/// </summary>
public static class Localization
{
	private static Dictionary<string, string> sTexts;
	private static string sLanguage;

	/// <summary>
	/// The loaded language: the name of its text asset. Until one is loaded, English is loaded
	/// from Resources on first use, as NGUI does.
	/// </summary>
	public static string language
	{
		get
		{
			EnsureLoaded();
			return sLanguage;
		}
	}

	public static void Load(TextAsset asset)
	{
		if (asset == null)
		{
			Debug.LogError("Localization: no text asset to load");
			return;
		}
		Dictionary<string, string> texts = new Dictionary<string, string>();
		foreach (string raw in asset.text.Split('\n'))
		{
			string line = raw.TrimEnd('\r');
			if (line.Trim().Length == 0 || line.TrimStart().StartsWith("//")) continue;
			int split = line.IndexOf(" = ", StringComparison.Ordinal);
			if (split < 0) continue;
			string key = line.Substring(0, split).Trim();
			texts[key] = line.Substring(split + 3).Replace("\\n", "\n");
		}
		sTexts = texts;
		sLanguage = asset.name;
	}

	/// <summary>
	/// The text of the key, or the key itself when the language has none.
	/// </summary>
	public static string Get(string key)
	{
		EnsureLoaded();
		string text;
		if (key != null && sTexts != null && sTexts.TryGetValue(key, out text)) return text;
		return key;
	}

	private static void EnsureLoaded()
	{
		if (sTexts != null) return;
		TextAsset english = Resources.Load<TextAsset>("English");
		if (english != null) Load(english);
		else sLanguage = "English";
	}
}
