/*
 * A splash screen that fades the logo in over FadeTime, holds it for half a second and fades it
 * out. It then loads the Login scene, pushing the splash scene onto the back stack.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UISplashView : UISceneView
{
    public Image CompanyLogo;
    public float FadeTime = 0.5f;

    protected override IEnumerator ShowViewAnim(UIView view)
    {
        // The cast requires the passed view to be a UISplashView.
        UISplashView splashView = (UISplashView)view;

        float time = 0f;
        while (time < 1f) {
            time += Time.deltaTime / FadeTime;
            splashView.CompanyLogo.color = new Color(1f, 1f, 1f, time);
            yield return 0;
        }

        time = 0f;
        yield return new WaitForSeconds(0.5f);

        while (time < 1f) {
            time += Time.deltaTime / FadeTime;
            splashView.CompanyLogo.color = new Color(1f, 1f, 1f, 1f - time);
            yield return 0;
        }

        Loader.LoadLevel("Login");
    }
}
