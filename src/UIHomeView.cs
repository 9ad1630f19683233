/*
 * Home screen that plays music and an intro video and initializes the Facebook SDK if needed. When
 * OnIntroTransitionEnds is called, the buttons fade in and a smoke loop starts. Start and gallery
 * each play a transition video, wait a fixed time, then show the fade notification with this view
 * as owner; OnSceneLoad closes the view and loads the named level.
 */
using UnityEngine;
using System.Collections;

using Facebook.Unity;

public class UIHomeView : UISceneView
{
	public UIFadeView FadeView;
	public UISettingsView SettingsView;
	public UIPlayVideo IntroTransition;
	public UIPlayVideo SlimerTransition;
	public UIPlayVideo DragonTransition;
	public UIPlayVideo SmokeLoop;
	public CanvasGroup ButtonsGroup;

	// UIScreen methods

	protected override void Initialize()
	{
		gameObject.SetActive(true);
		GameManager.Audio.PlayMusic("GeneralMusic");
		IntroTransition.ShowView();

		if (!FB.IsInitialized)
		{
			FB.Init();
		}
	}

	protected override void DeInitialize()
	{
		gameObject.SetActive(false);
		IntroTransition.Unload();
		SlimerTransition.Unload();
		DragonTransition.Unload();
		SmokeLoop.Unload();
	}

	protected IEnumerator ShowButtons()
	{
		float t = 0f;

		// Fade in
		while (t < 1f)
		{
			// Scaled frame time over 0.5 s gives a half-second fade; the buttons accept input only
			// after it completes.
			t += Time.deltaTime / 0.5f;
			ButtonsGroup.alpha = Mathf.Lerp(0f, 1f, t);
			yield return 0;
		}

		ButtonsGroup.blocksRaycasts = true;
	}

	protected IEnumerator ShowSlimerTransition()
	{
		SlimerTransition.ShowView();

		// Fixed delay, 1.8 s here and 1.1 s for the dragon, sets when the fade starts relative to
		// each video.
		yield return new WaitForSeconds(1.8f);

		// Fade out
		FadeView.ShowNotification(this);
	}

	protected IEnumerator ShowDragonTransition()
	{
		DragonTransition.ShowView();

		yield return new WaitForSeconds(1.1f);

		// Fade out
		FadeView.ShowNotification(this);
	}

	// Unity callbacks
	public void OnIntroTransitionEnds()
	{
		// The intro view stops blocking raycasts once it has finished.
		IntroTransition.Group.blocksRaycasts = false;
		StartCoroutine(ShowButtons());
		SmokeLoop.ShowView();
	}

	// Buttons callbacks
	public void OnStartClick()
	{
		StartCoroutine(ShowSlimerTransition());
	}

	public void OnGalleryClick()
	{
		StartCoroutine(ShowDragonTransition());
	}

	public void OnSceneLoad(string scene)
	{
		CloseView();
		Loader.LoadLevel(scene);
	}

	public void OnSettingsClick()
	{
		SettingsView.ShowView();
	}
}
