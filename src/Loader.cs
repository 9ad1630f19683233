/*
 * Loads scenes behind a fade of the Group canvas and keeps a stack of earlier scene names for back
 * navigation. The static methods run the Load coroutine on the last Loader to wake. Load blocks
 * input, fades out, resets the view caches, loads the scene, unloads unused assets, fades back in
 * and fires LoadComplete once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class Loader : MonoBehaviour {

    private static Loader _instance;
    public CanvasGroup Group;

    protected static Stack<string> Navigation;

    public event System.Action LoadComplete;

    void Awake() {
        _instance = this;
        // Each Loader that wakes starts with an empty scene history.
        Navigation = new Stack<string>();
        UIView.ResetNavigationStack();
    }

    public static void Reload () {
        _instance.StartCoroutine(_instance.Load(SceneManager.GetActiveScene().name));
    }

    public static void GoBack() {
        if (Navigation.Count > 0) {
            string activeScene = SceneManager.GetActiveScene().name;
            // Entries equal to the active scene are skipped. With the stack Menu, Game (Game on
            // top) while in Game, Game is popped and Menu loads. An empty stack does nothing.
            if (Navigation.Peek() == activeScene) {
                Navigation.Pop();
                GoBack();
            } else {
                _instance.StartCoroutine(_instance.Load(Navigation.Pop()));
            }
        }
    }

    public static void PopRoot()
	{
		string root = string.Empty;
		while (Navigation.Count > 0) {
			// The loop ends on the bottom-most entry, the first scene pushed, which is then
			// loaded.
			root = Navigation.Pop ();
            Debug.Log("Pop " + root);
		}

		_instance.StartCoroutine(_instance.Load(root));
	}

    public static void LoadLevel(string lvl, bool navigation = true) {

        if (navigation) {
            Navigation.Push(SceneManager.GetActiveScene().name);
        }

        _instance.StartCoroutine(_instance.Load(lvl));
    }

    #region Coroutines

    protected IEnumerator Load(string lvl) {
        // Disable event system while loading
        EventSystem e = FindObjectOfType<EventSystem>();

        if (e != null) {
            e.enabled = false;
        }
        // Fade to black-out
        float time = 0f;

        while (time < 1f) {
            // Dividing by 0.25 makes each fade last about a quarter second of scaled game time.
            time += Time.deltaTime / 0.25f;
            Group.alpha = Mathf.Lerp(0f, 1f, time);
            yield return 0;
        }

        // Reset views cache
        GameManager.ResetViewsCache();
        // Reset ui navigation stack
        UIView.ResetNavigationStack();

        AsyncOperation ao = SceneManager.LoadSceneAsync(lvl);

        yield return ao;

        // Clear garbage
        System.GC.Collect();

        ao = Resources.UnloadUnusedAssets();

        yield return ao;


        // Fade to game
        time = 0f;

        while (time < 1f) {
            time += Time.deltaTime / 0.25f;
            Group.alpha = Mathf.Lerp(1f, 0f, time);
            yield return 0;
        }

        if (LoadComplete != null) {
            LoadComplete();
        }

        // Subscribers are cleared after firing, so they run only for the next completed load.
        LoadComplete = null;
    }
    #endregion
}
