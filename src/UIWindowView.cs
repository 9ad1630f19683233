/*
 * Generic view whose show and close only activate and deactivate its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWindowView : UIView
{
	protected override void Initialize()
	{
		gameObject.SetActive(true);
	}

	protected override void DeInitialize()
	{
		gameObject.SetActive(false);
	}
}
