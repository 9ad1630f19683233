/*
 * Plays a UI sound on pointer click while the sibling Selectable is interactable, using Clip or
 * else the sound named "UISound"; removes itself in Start when there is no Selectable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIButtonSound : MonoBehaviour, IPointerClickHandler
{
	public AudioClip Clip;

	protected Selectable UIObject;

	void Start()
	{
		UIObject = GetComponent<Selectable>();

		if (UIObject == null)
		{
			Destroy(this);
			return;
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (UIObject.interactable)
		{
			if (Clip != null)
			{
				GameManager.Audio.PlayUISound(Clip);
			}
			else
			{
				GameManager.Audio.PlayUISound("UISound");
			}
		}
	}
}
