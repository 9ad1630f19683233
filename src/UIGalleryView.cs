/*
 * Browses saved photos one at a time, keeping a list of photo names and an index into it, and
 * enables previous and next only where another photo exists. Deleting asks through a notification
 * whose result comes back to OnNotificationResult. Sharing runs a chain of Facebook login
 * callbacks that ends in an upload, with a busy notification during the upload and a success or
 * error notice after it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

using Facebook.Unity;

#pragma warning disable 0618

public class UIGalleryView : UISceneView
{
	public UIPlayVideo SmokeLoop;
	public UISettingsView SettingsView;
	public UINotificationView FbAsyncNotificationView;
	public UINotificationView DeletePhotoView;
	public UIFullScreenPhotoView FullScreenPhotoView;
	public UIAlertNotificationView FbPostNotificationView;
	public UIAlertNotificationView FbPostErrorNotificationView;
	public UIAlertNotificationView DeletePhotoNotificationView;
	public GameObject PhotoLayout;
	public Text PhotoText;
	public RawImage PhotoImage;
	public Button PrevButton;
	public Button NextButton;

	/// <summary>
	/// Names copied from GameManager.GetPhotoList into a list so deletions apply locally;
	/// CurrentPhoto indexes it and is 0 when the list is empty.
	/// </summary>
	protected List<string> PhotoCollection;
	protected int CurrentPhoto;
	protected Texture2D Photo;

	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnBackClick();
		}
	}

	// UIScreen methods

	protected override void Initialize()
	{
		gameObject.SetActive(true);
		SmokeLoop.ShowView();

		PhotoCollection = GameManager.GetPhotoList().ToList();
		CurrentPhoto = 0;
		// Starting at index 0, previous is always off; next is off with zero or one photos, and
		// with zero the layout is hidden and nothing is loaded.
		PrevButton.interactable = false;
		if (PhotoCollection.Count == 0)
		{
			NextButton.interactable = false;
			PhotoLayout.SetActive(false);
		}
		else
		{
			if (PhotoCollection.Count == 1)
			{
				NextButton.interactable = false;
			}
			DisplayPhoto(PhotoCollection[CurrentPhoto]);
		}
	}

	protected override void DeInitialize()
	{
		gameObject.SetActive(false);
		SmokeLoop.Unload();
	}

	protected void DisplayPhoto(string photo)
	{
		// Caption shows the photo's date in short date form; the loaded texture is also kept in
		// Photo for full-screen view and upload.
		PhotoText.text = string.Format("¡FANTASMA ATRAPADO!\n{0}", GameManager.GetPhotoDate(photo).ToShortDateString());
		Photo = GameManager.LoadPhoto(photo);
		PhotoImage.texture = Photo;
	}

	public override void OnNotificationResult(UINotificationView sender, int option)
	{
		// Option 1 deletes the current photo from storage and from the list; other options leave
		// everything unchanged.
		if (option == 1)
		{
			GameManager.DeletePhoto(PhotoCollection[CurrentPhoto]);
			PhotoCollection.RemoveAt(CurrentPhoto);

			DeletePhotoNotificationView.ShowNotification(this);

			// With three photos at index 2, deleting leaves two, 2 > 1, so the index becomes 1 and
			// next turns off; deleting index 1 of three keeps index 1, now the former third photo.
			// Deleting the last photo gives Clamp(-1, 0, -1) = 0 and hides the layout.
			if (CurrentPhoto > PhotoCollection.Count - 1)
			{
				CurrentPhoto = Mathf.Clamp(CurrentPhoto - 1, 0, PhotoCollection.Count - 1);
			}
			if (CurrentPhoto == 0)
			{
				PrevButton.interactable = false;
			}

			if (PhotoCollection.Count == 0)
			{
				PrevButton.interactable = false;
				NextButton.interactable = false;
				PhotoLayout.SetActive(false);
			}
			else
			{
				if (CurrentPhoto == PhotoCollection.Count - 1)
				{
					NextButton.interactable = false;
				}
				DisplayPhoto(PhotoCollection[CurrentPhoto]);
			}
		}
	}

	// Buttons callbacks

	public void OnFullScrenPhoto()
	{
		FullScreenPhotoView.SetPhoto(Photo);
		FullScreenPhotoView.ShowView();
	}

	public void OnNextPhoto()
	{
		// Clamping keeps the index on the last photo; reaching it disables next, and any forward
		// move makes previous usable.
		CurrentPhoto = Mathf.Clamp(CurrentPhoto + 1, 0, PhotoCollection.Count - 1);
		if (CurrentPhoto == PhotoCollection.Count - 1)
		{
			NextButton.interactable = false;
		}
		if (!PrevButton.interactable)
		{
			PrevButton.interactable = true;
		}
		DisplayPhoto(PhotoCollection[CurrentPhoto]);
	}

	public void OnPrevPhoto()
	{
		CurrentPhoto = Mathf.Clamp(CurrentPhoto - 1, 0, PhotoCollection.Count - 1);
		if (CurrentPhoto == 0)
		{
			PrevButton.interactable = false;
		}
		if (!NextButton.interactable)
		{
			NextButton.interactable = true;
		}
		DisplayPhoto(PhotoCollection[CurrentPhoto]);
	}

	/// <summary>
	/// Uploads at once when logged in with publish_actions, asks for that permission when logged in
	/// without it, and otherwise starts a read-permission login whose callback repeats these
	/// checks.
	/// </summary>
	public void OnFbSharePhotoClick()
	{
		// https://developers.facebook.com/docs/unity/reference/current/FB.FB.IsLoggedIn
		if (FB.IsLoggedIn)
		{
			if (AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions"))
			{
				FbAsyncNotificationView.ShowNotification(this);
				// https://developers.facebook.com/docs/graph-api/reference/user/photos/
				GameManager.UploadPhoto(Photo, OnPhotoUpload);
			}
			else
			{
				List<string> perms = new List<string>() { "publish_actions" };
				FB.LogInWithPublishPermissions(perms, OnFbPublishLogin);
			}
		}
		else
		{
			FB.LogInWithReadPermissions(null, OnFbLogin);
		}
	}

	public void OnBackClick()
	{
		CloseView();
		Loader.GoBack();
	}

	public void OnSettingsClick()
	{
		SettingsView.ShowView();
	}

	public void OnDeletePhoto()
	{
		DeletePhotoView.ShowNotification(this);
	}

	/// <summary>
	/// Repeats the share checks after a login attempt; when the user is still not logged in,
	/// nothing happens.
	/// </summary>
	protected void OnFbLogin(ILoginResult result)
	{
		if (FB.IsLoggedIn)
		{
			if (AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions"))
			{
				FbAsyncNotificationView.ShowNotification(this);
				// https://developers.facebook.com/docs/graph-api/reference/user/photos/
				GameManager.UploadPhoto(Photo, OnPhotoUpload);
			}
			else
			{
				List<string> perms = new List<string>() { "publish_actions" };
				FB.LogInWithPublishPermissions(perms, OnFbPublishLogin);
			}
		}
	}

	/// <summary>
	/// Uploads only if publish_actions was granted; otherwise the share ends with no notice.
	/// </summary>
	protected void OnFbPublishLogin(ILoginResult result)
	{
		// https://developers.facebook.com/docs/facebook-login/permissions/v2.3#reference-manage_pages
		// https://developers.facebook.com/docs/facebook-login/permissions/v2.3#reference-publish_actions
		if (AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions"))
		{
			FbAsyncNotificationView.ShowNotification(this);
			// https://developers.facebook.com/docs/graph-api/reference/user/photos/
			GameManager.UploadPhoto(Photo, OnPhotoUpload);
		}
	}

	protected void OnPhotoUpload(IGraphResult result)
	{
		// The busy notification closes first; success needs both no cancellation and an empty
		// error string.
		FbAsyncNotificationView.CloseNotification();
		if (!result.Cancelled && string.IsNullOrEmpty(result.Error))
		{
			FbPostNotificationView.ShowNotification(this);
		}
		else
		{
			FbPostErrorNotificationView.ShowNotification(this);
		}
	}
}
