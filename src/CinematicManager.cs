using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts and stops the cinematics, which run as components of the main game object, and keeps
/// their control variables: name to value, a variable being set while it has a value.
/// </summary>
public class CinematicManager : MonoBehaviour
{
	private Dictionary<string, string> mControlVariables = new Dictionary<string, string>();
	private Cinematic mCurrentCinematic;
	private string mIntroDialog;

	/// <summary>
	/// Set by a restart, so the reloaded level starts without its intro or ending cinematic; the
	/// level reads it as it sets up, and the load spends it once faded in.
	/// </summary>
	public bool suppressIntroOutro { get; set; }

	void Start()
	{
		GetComponent<EMSceneTransitioner>().fadeInForTransitionComplete += OnFadeInForTransitionComplete;
	}

	void OnFadeInForTransitionComplete(string transitionTarget)
	{
		suppressIntroOutro = false;
	}

	public void SetCinematicControlVariable(string name, string value)
	{
		if (value == null)
		{
			mControlVariables.Remove(name);
		}
		else
		{
			mControlVariables[name] = value;
		}
	}

	public string GetCinematicControlVariable(string name)
	{
		string value;
		return mControlVariables.TryGetValue(name, out value) ? value : null;
	}

	public bool IsCinematicControlVariableSet(string name)
	{
		return GetCinematicControlVariable(name) != null;
	}

	// The cinematic's Play is started by name, as the subclasses declare it.
	Coroutine Play(Type type, int startPoint)
	{
		mCurrentCinematic = (Cinematic)gameObject.AddComponent(type);
		return mCurrentCinematic.StartCoroutine("Play", startPoint);
	}

	/// <summary>
	/// The tutorial, for a player who has not seen it through, unless it already runs.
	/// </summary>
	public void PlayTutorialIfNecessary()
	{
		if (!GetComponent<GameData>().playerProgression.HasIntroBeenViewedForLevel(1, 1) && !(mCurrentCinematic is CinematicLevel1 && mCurrentCinematic != null))
		{
			Play(typeof(CinematicLevel1), 0);
		}
	}

	/// <summary>
	/// The running cinematic is stopped and played again from startPoint.
	/// </summary>
	public void RestartCurrentCinematic(int startPoint)
	{
		if (mCurrentCinematic == null)
		{
			return;
		}
		Type type = mCurrentCinematic.GetType();
		StopAllCinematics();
		Play(type, startPoint);
	}

	public void StopAllCinematics()
	{
		StopAllCoroutines();
		gameObject.SendMessage("Stop", SendMessageOptions.DontRequireReceiver);
		foreach (Cinematic cinematic in GetComponents<Cinematic>())
		{
			Destroy(cinematic);
		}
		mCurrentCinematic = null;
	}

	/// <summary>
	/// Shows the intro dialog the level set up, once: false when there is none to play, and after a
	/// restart. Its closing fires CINEMATIC_FINISHED, on which the level starts and records it.
	/// </summary>
	public bool PlayIntroForLevelIfNecessary(int chapter, int level)
	{
		string introDialog = mIntroDialog;
		mIntroDialog = null;
		if (introDialog == null || GetComponent<GameData>().playerProgression.HasIntroBeenViewedForLevel(chapter, level))
		{
			return false;
		}
		EMModalDialog dialog = Cinematic.CreateStewartDialog(introDialog);
		dialog.dialogClosed += OnIntroDialogClosed;
		EMDialogQueue.mainQueue.ShowDialog(dialog);
		return true;
	}

	void OnIntroDialogClosed(EMModalDialog dialog)
	{
		EMEventDispatcher.instance.FireEvent("CINEMATIC_FINISHED", null);
	}

	// An intro cinematic takes over the level's own intro; it is recorded once played through.
	void SetupIntroCinematic(Type type, int chapter, int level)
	{
		if (!suppressIntroOutro && !GetComponent<GameData>().playerProgression.HasIntroBeenViewedForLevel(chapter, level))
		{
			StartCoroutine(RecordIntroWhenPlayed(Play(type, 0), chapter, level));
		}
	}

	IEnumerator RecordIntroWhenPlayed(Coroutine play, int chapter, int level)
	{
		yield return play;
		GetComponent<GameData>().playerProgression.RegisterIntroViewedForLevel(chapter, level);
	}

	// An ending cinematic plays until the level has been won once.
	void SetupEndingCinematic(Type type, int chapter, int level)
	{
		if (!suppressIntroOutro && !GetComponent<GameData>().playerProgression.HasOutroBeenViewedForLevel(chapter, level))
		{
			Play(type, 0);
		}
	}

	public void SetupLevel26Cinematic()
	{
		SetupIntroCinematic(typeof(CinematicLevel26), 2, 1);
	}

	public void SetupLevel51Cinematic()
	{
		SetupIntroCinematic(typeof(CinematicLevel51), 3, 1);
	}

	// No script of their own: the intro of chapter 4's first two levels is a dialog of Stewart's.
	public void SetupLevel76Cinematic()
	{
		mIntroDialog = suppressIntroOutro ? null : "[TEXT_076_01_XX]";
	}

	public void SetupLevel77Cinematic()
	{
		mIntroDialog = suppressIntroOutro ? null : "[TEXT_077_01_XX]";
	}

	public void SetupLevel25Cinematic()
	{
		SetupEndingCinematic(typeof(CinematicLevel25), 1, 25);
	}

	public void SetupLevel50Cinematic()
	{
		SetupEndingCinematic(typeof(CinematicLevel50), 2, 25);
	}

	public void SetupLevel75Cinematic()
	{
		SetupEndingCinematic(typeof(CinematicLevel75), 3, 25);
	}

	public void SetupLevel100Cinematic()
	{
		SetupEndingCinematic(typeof(CinematicLevel100), 4, 25);
	}
}
