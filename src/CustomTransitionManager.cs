/*
 * Reacts when the main game's scene transitioner finishes fading out. It decodes the target string
 * and loads the Lobby, then on a later frame scrolls the Lobby's level select to a chapter and,
 * for credits, opens the credits menu. The handler is added in Start and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CustomTransitionManager : MonoBehaviour {
    // Use this for initialization
    void Start () {
        EMGame.mainGame.GetComponent<EMSceneTransitioner>().fadeOutForTransitionComplete += this.OnFadeOutForTransitionComplete;
    }

    void OnDestroy() {
        EMGame.mainGame.GetComponent<EMSceneTransitioner>().fadeOutForTransitionComplete -= this.OnFadeOutForTransitionComplete;
    }

    void OnFadeOutForTransitionComplete(string target) {
        // A target like "levelselect:3" splits into "levelselect" and "3". Credits always scrolls
        // to chapter 5, and any other target does nothing.
        string[] targetComponents = target.Split(new char[]{':'});
        if (targetComponents[0].Equals("levelselect")) {
            int selectedChapter = int.Parse(targetComponents[1]);
            Application.LoadLevel("Lobby");
            StartCoroutine(OpenLevelSelect(selectedChapter));
        } else if (targetComponents[0].Equals("credits")) {
            Application.LoadLevel("Lobby");
            StartCoroutine(OpenLevelSelect(5));
            StartCoroutine(OpenCredits());
        }
    }

    IEnumerator OpenLevelSelect(int chapter) {
        // Waiting one frame lets the Lobby load take effect, so its UI Root can be found.
        yield return 0;
        LobbyMenu lobbyMenu = GameObject.Find("UI Root").GetComponent<LobbyMenu>();
        lobbyMenu.ScrollToChapter(chapter);
    }

    IEnumerator OpenCredits() {
        yield return 2;
        EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("CreditsMenu", 0f);
    }
}
