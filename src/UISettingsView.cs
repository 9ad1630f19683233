/*
 * Settings panel with toggles for music and sound effects, a Facebook connect or disconnect
 * button, and links to credits and a privacy page. Labels are picked from current state each time
 * the panel opens and after each change. Muting goes through GameManager.Audio, and Facebook state
 * is read back from FB.IsLoggedIn.
 */
using UnityEngine;
using UnityEngine.UI;

using Facebook.Unity;

public class UISettingsView : UIView
{
	public UICreditsView CreditsView;
	public Toggle MusicToggle;
	public Toggle SoundToggle;
	public Text FbButtonText;
	public Text MusicToggleLabel;
	public Text SoundToggleLabel;
	public string PrivacyUrl;

	// UIView methods

	protected override void Initialize()
	{
		gameObject.SetActive(true);
		FbButtonText.text = (FB.IsLoggedIn)? "DESCONECTAR FACEBOOK" : "CONECTAR CON FACEBOOK";
		// A toggle is on when its volume is above zero, so a zero volume shows as muted.
		MusicToggle.isOn = GameManager.Audio.MusicVolume > 0f;
		SoundToggle.isOn = GameManager.Audio.SoundVolume > 0f;
		MusicToggleLabel.text = (MusicToggle.isOn)? "DESACTIVAR MÚSICA" : "ACTIVAR MÚSICA";
		SoundToggleLabel.text = (SoundToggle.isOn)? "DESACTIVAR SONIDOS FX" : "ACTIVAR SONIDOS FX";
	}

	protected override void DeInitialize()
	{
		gameObject.SetActive(false);
	}

	// Buttons callbacks
	public void OnSoundSelect(bool select)
	{
		// A selected toggle means unmuted, so the mute flag is the negation.
		GameManager.Audio.MuteSound(!select);
		SoundToggleLabel.text = (select)? "DESACTIVAR SONIDOS FX" : "ACTIVAR SONIDOS FX";
	}

	public void OnMusicSelect(bool select)
	{
		GameManager.Audio.MuteMusic(!select);
		MusicToggleLabel.text = (select) ? "DESACTIVAR MÚSICA" : "ACTIVAR MÚSICA";
	}

	public void OnFacebookClick()
	{
		// https://developers.facebook.com/docs/unity/reference/current/FB.FB.IsLoggedIn
		if (FB.IsLoggedIn)
		{
			// Logout updates the label at once; login updates it only in OnFbLogin, once the SDK
			// calls back.
			FB.LogOut();
			FbButtonText.text = (FB.IsLoggedIn)? "DESCONECTAR FACEBOOK" : "CONECTAR CON FACEBOOK";
		}
		else
		{
			FB.LogInWithReadPermissions(null, OnFbLogin);
		}        
	}

	public void OnCreditsClick()
	{
		CreditsView.ShowView();
	}

	public void OnPrivacyClick()
	{
		Application.OpenURL(PrivacyUrl);
	}

	public void OnCloseClick()
	{
		CloseView();
	}

	// Facebook callback
	protected void OnFbLogin(ILoginResult result)
	{
		// https://developers.facebook.com/docs/unity/reference/current/FB.FB.IsLoggedIn
		FbButtonText.text = (FB.IsLoggedIn)? "DESCONECTAR FACEBOOK" : "CONECTAR CON FACEBOOK";
	}
}
