/*
 * A view that shows itself in Start; its default show and close animations only wait one frame
 * until a subclass overrides them.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Animator))]
public class UISceneView : UIView
{
    protected virtual void Start()
    {
        ShowView(this.ShowViewAnim);
    }

    protected virtual IEnumerator ShowViewAnim(UIView view) {
        yield return 0;
    }

    protected virtual IEnumerator CloseViewAnim(UIView view) {
        yield return 0;
    }
}
