/*
 * Full-screen photo viewer whose texture is set through SetPhoto before ShowView; showing and
 * closing toggle its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFullScreenPhotoView : UIView
{
	public RawImage PhotoImage;

	protected Texture2D Photo;

	public void SetPhoto(Texture2D photo)
	{
		Photo = photo;
		PhotoImage.texture = photo;
	}

	// Buttons callbacks
	public void OnCloseClick()
	{
		CloseView();
	}

	// UIView methods

	protected override void Initialize()
	{
		gameObject.SetActive(true);
	}

	protected override void DeInitialize()
	{
		gameObject.SetActive(false);
	}
}
