/*
 * A view that passes itself to PushRoot in Start; its default show and close animations only wait
 * one frame.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Animator))]
public class UIRootView : UIView
{
    protected virtual void Start()
    {
        PushRoot(this, this.ShowViewAnim);
    }

    protected virtual IEnumerator ShowViewAnim(UIView view) {
        yield return 0;
    }

    protected virtual IEnumerator CloseViewAnim(UIView view) {
        yield return 0;
    }
}
