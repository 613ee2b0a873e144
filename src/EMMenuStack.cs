using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Menus shown on the first UIRoot, each from its prefab in Resources/Prefabs, stacked: GoBack
/// closes the top one.
/// </summary>
public class EMMenuStack : MonoBehaviour
{
	private List<GameObject> mMenus = new List<GameObject>();

	public GameObject ShowMenu(string menuName)
	{
		return ShowMenu(menuName, 0f);
	}

	/// <summary>
	/// The menu is placed offsetY above the centre of the screen.
	/// </summary>
	public GameObject ShowMenu(string menuName, float offsetY)
	{
		GetComponent<EMScreenDimmer>().MoveScreenDimmerToFront();
		GameObject menu = NGUITools.AddChild(UIRoot.list[0].gameObject, (GameObject)Resources.Load("Prefabs/" + menuName));
		menu.name = menuName;
		menu.transform.localPosition = new Vector3(0f, offsetY, 0f);
		NGUITools.BringForward(menu);
		mMenus.Add(menu);
		return menu;
	}

	public bool AnyMenusOpen()
	{
		mMenus.RemoveAll(menu => menu == null);
		return mMenus.Count > 0;
	}

	public void GoBack()
	{
		if (AnyMenusOpen())
		{
			GameObject menu = mMenus[mMenus.Count - 1];
			mMenus.RemoveAt(mMenus.Count - 1);
			Destroy(menu);
		}
		GetComponent<EMScreenDimmer>().SuggestDimmerNoLongerNecessary();
	}

	public void CloseAllMenus()
	{
		CloseAllMenusInstantly();
	}

	public void CloseAllMenusInstantly()
	{
		foreach (GameObject menu in mMenus)
		{
			if (menu != null)
			{
				Destroy(menu);
			}
		}
		mMenus.Clear();
		GetComponent<EMScreenDimmer>().SuggestDimmerNoLongerNecessary();
	}
}
