/*
 * Instruction page that can be chained: Next closes this page and shows NextInstructionView when
 * set, so pages run in sequence until a null link.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIInstructionsView : UIView
{
	public UIInstructionsView NextInstructionView;

	// Buttons callbacks
	public void OnCloseClick()
	{
		CloseView();
	}

	public void OnNextClick()
	{
		CloseView();
		if (NextInstructionView != null)
		{
			NextInstructionView.ShowView();
		}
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
