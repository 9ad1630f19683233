/*
 * Ghost-finding camera screen: showing it loads the Vuforia dataset once per run and starts visor
 * music, the visor video and the first instruction page. The photo button plays a camera video,
 * and captures only when the ghost finder reports an active ghost, opening the photo result view
 * no sooner than two seconds after the press.
 */
using UnityEngine;
using System.Collections;

public class UIVisorView : UISceneView
{
	public UIPhotoResultView PhotoResultView;
	public UIPlayVideo VisorVideo;
	public UIPlayVideo CameraVideo;
	public UIInstructionsView InstructionsView;
	public GhostFinder Finder;
	public Camera ScreenShotCamera;

	/// <summary>
	/// Static, so the dataset loads once per run across visor instances; set only after a
	/// successful load, so a failed load is retried on the next show.
	/// </summary>
	protected static bool VuforiaLoaded;

	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnBackClick();
		}
	}

	// UIView methods

	protected override void Initialize()
	{
		gameObject.SetActive(true);

		// Load trackers
		StartCoroutine(LoadTrackers());

		GameManager.Audio.PlayMusic("VisorMusic");
		VisorVideo.ShowView();
		InstructionsView.ShowView();
	}

	protected override void DeInitialize()
	{
		gameObject.SetActive(false);
		VisorVideo.Unload();
		CameraVideo.Unload();
	}

	protected IEnumerator LoadTrackers()
	{
		if (Vuforia.VuforiaRuntimeUtilities.IsVuforiaEnabled() && !VuforiaLoaded)
		{
			// Waits frame by frame until Vuforia's tracker manager exists before asking it for an
			// object tracker.
			while (Vuforia.TrackerManager.Instance == null)
			{
				yield return 0;
			}

			Vuforia.ObjectTracker tracker = Vuforia.TrackerManager.Instance.GetTracker<Vuforia.ObjectTracker>();
			Vuforia.DataSet dataSet = tracker.CreateDataSet();
			if(dataSet.Load(Application.persistentDataPath + "/QCAR/GhostBusters.xml", Vuforia.VuforiaUnity.StorageType.STORAGE_ABSOLUTE))
			{
				tracker.ActivateDataSet(dataSet);
				VuforiaLoaded = true;
			}
		}
	}

	protected IEnumerator TakePhoto()
	{
		float time = Time.time;

		// We should only read the screen buffer after rendering is complete
		yield return new WaitForEndOfFrame();

		RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);

		ScreenShotCamera.targetTexture = rt;
		Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
		ScreenShotCamera.Render();
		// ReadPixels copies from the active render texture, so rt is made active for the read;
		// afterwards the camera target and active texture are reset and rt destroyed.
		RenderTexture.active = rt;
		screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		screenShot.Apply();
		ScreenShotCamera.targetTexture = null;
		RenderTexture.active = null;
		Destroy(rt);

		PhotoResultView.SetPhoto(screenShot);

		// Time.time is game time; with a capture done 0.1 s after the press, the loop waits about
		// 1.9 s more.
		while (Time.time - time < 2f)
		{
			yield return 0;
		}

		PhotoResultView.ShowView();
	}

	public void OnBackClick()
	{
		CloseView();
		Loader.GoBack();
	}

	public void OnPhotoClick()
	{
		CameraVideo.ShowView();
		if (Finder.GhostActive()) {
			StartCoroutine (TakePhoto ());
		}
	}
}
