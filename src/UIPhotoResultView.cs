/*
 * Shows a captured photo with save, share and gallery actions and plays a success sound when
 * shown. Save closes the view, stores the photo and shows a saved notice. Share follows the same
 * Facebook chain as the gallery: upload when publish_actions is held, request it when logged in
 * without it, or log in first, with a busy notification during upload and a success or error
 * notice after.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Facebook.Unity;

#pragma warning disable 0618

public class UIPhotoResultView : UIView
{
	public UIVisorView VisorView;
	public UINotificationView FbAsyncNotificationView;
	public UIAlertNotificationView SavedPhotoNotificationView;
	public UIAlertNotificationView FbPostNotificationView;
	public UIAlertNotificationView FbPostErrorNotificationView;
	public RawImage PhotoImage;

	protected Texture2D Photo;

	/// <summary>
	/// Keeps the texture for save and upload and displays it; the visor calls this before ShowView.
	/// </summary>
	public void SetPhoto(Texture2D photo)
	{
		Photo = photo;
		PhotoImage.texture = photo;
	}

	// Buttons callbacks
	public void OnGaleryClick()
	{
		// Closes the visor scene view rather than this one, then loads the Gallery level.
		VisorView.CloseView();
		Loader.LoadLevel("Gallery");
	}

	public void OnSaveClick()
	{
		CloseView();
		GameManager.SavePhoto(Photo);
		SavedPhotoNotificationView.ShowNotification(this);
	}

	public void OnShareClick()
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

	public void OnCloseClick()
	{
		CloseView();
	}

	protected void OnFbLogin(ILoginResult result)
	{
		// Runs after a read-permission login; if the user is logged in it repeats the permission
		// check, otherwise nothing happens.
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
		FbAsyncNotificationView.CloseNotification();
		// Success requires the request not cancelled and an empty error.
		if (!result.Cancelled && string.IsNullOrEmpty(result.Error))
		{
			FbPostNotificationView.ShowNotification(this);
		}
		else
		{
			FbPostErrorNotificationView.ShowNotification(this);
		}
	}

	// UIView methods

	protected override void Initialize()
	{
		gameObject.SetActive(true);

		GameManager.Audio.PlayUISound("Success");
	}

	protected override void DeInitialize()
	{
		gameObject.SetActive(false);
	}
}
