/*
 * Credits panel; showing activates its GameObject and closing deactivates it once the close
 * transition ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICreditsView : UIView
{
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
