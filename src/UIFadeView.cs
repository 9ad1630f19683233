/*
 * Notification view that adds no members to UINotificationView.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

#pragma warning disable 0618

public class UIFadeView : UINotificationView
{

}
