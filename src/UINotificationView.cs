/*
 * A pop-up view that activates its object when shown and deactivates it when closed, fading its
 * Group alpha over half a second in each direction. The view that opened it is kept as Sender and
 * receives the chosen option through OnNotificationResult.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Animator))]
public class UINotificationView : UIView
{
    protected UIView Sender;

    protected override void Initialize()
    {
        gameObject.SetActive(true);
    }

    protected override void DeInitialize()
    {
        gameObject.SetActive(false);
    }

    protected virtual IEnumerator ShowNotificationAnim(UIView target) {
        float time = 0f;
        float timestamp = Time.realtimeSinceStartup;

        while (time < 1f)
        {
            // Uses real time rather than scaled time, so the fade still runs when Time.timeScale
            // is zero. The time elapsed since the last frame is added at each step.
            time += (Time.realtimeSinceStartup - timestamp) / 0.5f;
            target.Group.alpha = Mathf.Lerp(0f, 1f, time);
            timestamp = Time.realtimeSinceStartup;
            yield return 0;
        }
    }

    protected virtual IEnumerator CloseNotificationAnim(UIView target) {
        float time = 0f;
        float timestamp = Time.realtimeSinceStartup;

        while (time < 1f)
        {
            time += (Time.realtimeSinceStartup - timestamp) / 0.5f;
            target.Group.alpha = Mathf.Lerp(1f, 0f, time);
            timestamp = Time.realtimeSinceStartup;
            yield return 0;
        }
    }

    public void ShowNotification(UIView sender)
    {
        Sender = sender;
        ShowView(this.ShowNotificationAnim);
    }

    public void ShowNotification(ViewTransitionType type, UIView sender) {
        Sender = sender;
        ShowView(type, this.ShowNotificationAnim);
    }

    public void CloseNotification()
    {
        CloseView(this.CloseNotificationAnim);
    }

    /// <summary>
    /// Closes first and then reports the option. OnOptionReport reports without closing, so the
    /// notification stays open.
    /// </summary>
    public virtual void OnOptionClick(int option) {
        CloseNotification();

        if (Sender != null) {
            Sender.OnNotificationResult(this, option);
        }
    }

    public virtual void OnOptionReport(int option) {

        if (Sender != null) {
            Sender.OnNotificationResult(this, option);
        }
    }
}
