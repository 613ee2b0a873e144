/*
 * Fades a full-screen black NGUI sprite in and out to cover a scene change while game time is
 * paused. Transition starts a fade to opaque. When the screen is dark, Update clears queued
 * dialogs, achievements and menus, then either loads the level or raises
 * fadeOutForTransitionComplete for "custom:" targets. It then fades back to clear, restores time
 * and raises fadeInForTransitionComplete. A non-null transitionTarget marks a transition in
 * progress.
 */
using System;
using UnityEngine;

public class EMSceneTransitioner : MonoBehaviour
{
	public delegate void EMSceneTransitionerFadeComplete(string transitionTarget);
	public event EMSceneTransitionerFadeComplete fadeOutForTransitionComplete;
	
	public event EMSceneTransitionerFadeComplete fadeInForTransitionComplete;
	
	public object transitionData {	get; set; }
	
	public float fadeSpeed = 1.0f;

	public GameObject quadPrefab;
	
	private bool isFadingIn = true;
	private UISprite quad = null;
	private bool isFadingOut = false;
	
	private string transitionTarget = null;
	
	private float alpha;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (transitionTarget == null) {
			return;
		}
		
		if (isFadingOut) {
			// fixedDeltaTime is not scaled, so this still advances while timeScale is 0. With 0.02
			// and fadeSpeed 1, each direction takes about 50 frames.
			alpha += Time.fixedDeltaTime * fadeSpeed;
			alpha = Mathf.Min(1.0f, alpha);
			
			quad.color = new Color(quad.color.r, quad.color.g, quad.color.b, alpha);
			
			if (alpha > 0.99) {
				EMDialogQueue.mainQueue.CleanupStrandedDialogs();
				GetComponent<AchievementUnlockQueue>().Cleanup();
				EMGame.mainGame.GetComponent<EMMenuStack>().CloseAllMenusInstantly();
			
				if (transitionTarget.StartsWith("custom:")) {
					// Replace strips every "custom:" occurrence, so "custom:Shop" reaches
					// listeners as "Shop".
					string customScene = transitionTarget.Replace("custom:", string.Empty);
					if (fadeOutForTransitionComplete != null) {
						fadeOutForTransitionComplete(customScene);
					}
				} else {
					Application.LoadLevel(transitionTarget);
				}
				
				isFadingOut = false;
				isFadingIn = true;
			}
		} else if (isFadingIn) {
			// Loading a level destroys the quad, so a fully opaque one is rebuilt here; alpha
			// still holds about 1.
			if (this.quad == null) {
				CreateQuad(1.0f);
			}
			
			alpha -= Time.fixedDeltaTime * fadeSpeed;
			alpha = Mathf.Max(0.0f, alpha);
			
			quad.color = new Color(quad.color.r, quad.color.g, quad.color.b, alpha);
			
			if (alpha < 0.01) {
			
				isFadingOut = false;
				Destroy(quad.gameObject);
				quad = null;
				Time.timeScale = 1.0f;
				
				if (fadeInForTransitionComplete != null) {
					// Listeners get the full target, including any "custom:" prefix.
					fadeInForTransitionComplete(transitionTarget);
				}
				
				transitionTarget = null;
				
				EMDialogQueue.mainQueue.ShowNextDialogInQueueIfPossible();
			}
		}
	}
	
	public void Transition(string target) {
		// Calls made during a transition are dropped rather than queued.
		if (transitionTarget != null) {
			return;
		}
		
		transitionTarget = target;
		
		alpha = 0.0f;
		isFadingIn = false;
		isFadingOut = true;
		Time.timeScale = 0.0f;
		
		CreateQuad(0.0f);
	}
	
	private void CreateQuad(float alpha) {
		// Assumes at least one UIRoot exists and parents the overlay to the first one.
		UIRoot rootComponent = UIRoot.list[0];
		quad = NGUITools.AddChild(rootComponent.gameObject, quadPrefab).GetComponent<UISprite>();
		NGUITools.BringForward(quad.gameObject);
		quad.color = new Color(0.0f, 0.0f, 0.0f, alpha);
	}

	public bool IsTransitioning() {
		return transitionTarget != null;
	}

	void LateUpdate() {
		if (quad != null) {
			// Re-raising the quad each frame keeps widgets added later from drawing over the fade.
			NGUITools.BringForward(quad.gameObject);
		}
	}
}
