/*
 * Fades the target view's canvas group from transparent to opaque over half a second, waits one
 * second, then closes the notification itself.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIAlertNotificationView : UINotificationView
{
	protected override IEnumerator ShowNotificationAnim(UIView target)
	{
		float t = 0f;
		float time = Time.realtimeSinceStartup;

		// Fade in
		while (t < 1f)
		{
			// Real elapsed time divided by 0.5: at 60 frames per second each frame adds about
			// 0.033, and time scale has no effect.
			t += (Time.realtimeSinceStartup - time) / 0.5f;
			target.Group.alpha = Mathf.Lerp(0f, 1f, t);
			time = Time.realtimeSinceStartup;
			yield return 0;
		}

		yield return new WaitForSeconds(1.0f);

		CloseNotification();
	}
}
