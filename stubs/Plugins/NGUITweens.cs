// Stand-in for NGUI (the Unity UI plug-in), 3.x: the tweens (UITweener and the Tween* classes, with
// the studio's local additions extraData and TweenAlphaComplex), EventDelegate and RealTime.
// A tween plays once from `from` to `to` over `duration` seconds after `delay`, in real time unless
// ignoreTimeScale is off; when it ends it disables itself and runs its onFinished delegates with
// UITweener.current set to it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary>
/// A callback kept by NGUI: a delegate, or a method named on a script. Two are equal when they
/// name the same method on the same object, however they were made.
/// </summary>
public class EventDelegate
{
	public delegate void Callback();

	private readonly object mTarget;
	private readonly string mMethodName;
	private readonly Callback mCallback;

	public EventDelegate(Callback call)
	{
		mCallback = call;
		if (call != null)
		{
			mTarget = call.Target;
			mMethodName = call.Method.Name;
		}
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	/// <summary>
	/// Calls the delegate, or the named method on the target (public or not); false when there is
	/// nothing to call.
	/// </summary>
	public bool Execute()
	{
		if (mCallback != null)
		{
			mCallback();
			return true;
		}
		MonoBehaviour target = mTarget as MonoBehaviour;
		if (target == null || string.IsNullOrEmpty(mMethodName)) return false;
		MethodInfo method = null;
		for (Type t = target.GetType(); t != null && method == null; t = t.BaseType)
		{
			method = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
		}
		if (method == null)
		{
			Debug.LogError("EventDelegate: " + target.GetType().Name + " has no method " + mMethodName + "()");
			return false;
		}
		try
		{
			method.Invoke(target, null);
		}
		catch (TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		return true;
	}

	/// <summary>
	/// Runs each delegate of the list; the list may change while it runs.
	/// </summary>
	internal static void Execute(List<EventDelegate> list)
	{
		for (int i = 0; i < list.Count;)
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
				if (i >= list.Count) break;
				if (list[i] != del) continue;
			}
			i++;
		}
	}

	public override bool Equals(object obj)
	{
		if (obj is Callback call) return ReferenceEquals(call.Target, mTarget) && call.Method.Name == mMethodName;
		if (obj is EventDelegate other) return ReferenceEquals(other.mTarget, mTarget) && other.mMethodName == mMethodName;
		return false;
	}

	public override int GetHashCode()
	{
		return (mTarget == null ? 0 : RuntimeHelpers.GetHashCode(mTarget)) ^ (mMethodName == null ? 0 : mMethodName.GetHashCode());
	}
}

/// <summary>
/// NGUI's clock that runs while the game's time scale is 0.
/// </summary>
public static class RealTime
{
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}

public abstract class UITweener : MonoBehaviour
{
	/// <summary>
	/// The tween whose onFinished delegates are running.
	/// </summary>
	public static UITweener current;

	public float duration = 1f;
	public float delay;
	public bool ignoreTimeScale = true;
	public int tweenGroup;

	[NonSerialized]
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	/// <summary>
	/// Anything the caller hangs on the tween for its finished handler (a local addition to NGUI).
	/// </summary>
	[NonSerialized]
	public object extraData;

	private bool mStarted;
	private float mStartTime;
	private float mFactor;
	private List<EventDelegate> mTemp;

	public void AddOnFinished(EventDelegate.Callback del)
	{
		foreach (EventDelegate existing in onFinished)
		{
			if (existing != null && existing.Equals(del)) return;
		}
		onFinished.Add(new EventDelegate(del));
	}

	public void AddOnFinished(EventDelegate del)
	{
		if (!onFinished.Contains(del)) onFinished.Add(del);
	}

	/// <summary>
	/// Removes the delegate, also while the finished delegates are running (then it is not kept).
	/// </summary>
	public void RemoveOnFinished(EventDelegate del)
	{
		onFinished.Remove(del);
		if (mTemp != null) mTemp.Remove(del);
	}

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = 0f;
		Sample(0f, false);
	}

	public void PlayForward()
	{
		enabled = true;
		Update();
	}

	private void Start()
	{
		Update();
	}

	private void Update()
	{
		float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		float time = ignoreTimeScale ? Time.realtimeSinceStartup : Time.time;
		if (!mStarted)
		{
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;
		mFactor += (duration > 0f ? 1f / duration : 1000f) * delta;
		if (duration <= 0f || mFactor >= 1f)
		{
			mFactor = 1f;
			Sample(1f, true);
			enabled = false;
			Finish();
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	private void Finish()
	{
		UITweener before = current;
		current = this;
		mTemp = onFinished;
		onFinished = new List<EventDelegate>();
		try
		{
			EventDelegate.Execute(mTemp);
		}
		finally
		{
			// Delegates that were not removed while running stay for the next play.
			foreach (EventDelegate del in mTemp)
			{
				if (del != null && !onFinished.Contains(del)) onFinished.Add(del);
			}
			mTemp = null;
			current = before;
		}
	}

	private void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>
	/// The tween of type T on the object (the one of group 0), added if there is none, set to play
	/// from the beginning over duration seconds.
	/// </summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = null;
		foreach (T t in go.GetComponents<T>())
		{
			if (t.tweenGroup == 0)
			{
				comp = t;
				break;
			}
		}
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.enabled = true;
		return comp;
	}

	/// <summary>
	/// For a tween begun with no duration: jumps to the end at once, without the finished delegates.
	/// </summary>
	protected void EndAtOnce()
	{
		if (duration > 0f) return;
		Sample(1f, true);
		enabled = false;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localPosition = Vector3.Lerp(from, to, factor);
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.from = comp.transform.localPosition;
		comp.to = pos;
		comp.EndAtOnce();
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localScale = Vector3.Lerp(from, to, factor);
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = comp.transform.localScale;
		comp.to = scale;
		comp.EndAtOnce();
		return comp;
	}
}

/// <summary>
/// Fades the object's widget or panel (else its SpriteRenderer, else the first widget below it).
/// </summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	private bool mCached;
	private UIRect mRect;
	private SpriteRenderer mSprite;

	private float value
	{
		get
		{
			Cache();
			if (mRect != null) return mRect.alpha;
			return mSprite != null ? mSprite.color.a : 1f;
		}
		set
		{
			Cache();
			if (mRect != null) mRect.alpha = value;
			else if (mSprite != null) mSprite.color = new Color(mSprite.color.r, mSprite.color.g, mSprite.color.b, value);
		}
	}

	private void Cache()
	{
		if (mCached) return;
		mCached = true;
		mRect = GetComponent<UIRect>();
		if (mRect != null) return;
		mSprite = GetComponent<SpriteRenderer>();
		if (mSprite == null) mRect = GetComponentInChildren<UIRect>();
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		comp.EndAtOnce();
		return comp;
	}
}

/// <summary>
/// Fades every widget and SpriteRenderer of the object's whole tree together (a local addition to
/// NGUI).
/// </summary>
public class TweenAlphaComplex : UITweener
{
	public float from = 1f;
	public float to = 1f;

	private float value
	{
		get
		{
			UIWidget[] widgets = GetComponentsInChildren<UIWidget>(true);
			if (widgets.Length > 0) return widgets[0].alpha;
			SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>(true);
			return sprites.Length > 0 ? sprites[0].color.a : 1f;
		}
		set
		{
			foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true)) w.alpha = value;
			foreach (SpriteRenderer s in GetComponentsInChildren<SpriteRenderer>(true))
			{
				s.color = new Color(s.color.r, s.color.g, s.color.b, value);
			}
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlphaComplex Begin(GameObject go, float duration, float alpha)
	{
		TweenAlphaComplex comp = Begin<TweenAlphaComplex>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		comp.EndAtOnce();
		return comp;
	}
}

/// <summary>
/// Tints the object's widget (else its SpriteRenderer, else the first widget below it).
/// </summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	private bool mCached;
	private UIWidget mWidget;
	private SpriteRenderer mSprite;

	private Color value
	{
		get
		{
			Cache();
			if (mWidget != null) return mWidget.color;
			return mSprite != null ? mSprite.color : Color.white;
		}
		set
		{
			Cache();
			if (mWidget != null) mWidget.color = value;
			else if (mSprite != null) mSprite.color = value;
		}
	}

	private void Cache()
	{
		if (mCached) return;
		mCached = true;
		mWidget = GetComponent<UIWidget>();
		if (mWidget != null) return;
		mSprite = GetComponent<SpriteRenderer>();
		if (mSprite == null) mWidget = GetComponentInChildren<UIWidget>();
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		comp.EndAtOnce();
		return comp;
	}
}
