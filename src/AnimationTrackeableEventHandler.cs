/*
 * Shows, animates and sounds a tracked target's child content when a Vuforia trackable is found,
 * and hides and silences it when the trackable is lost. Start registers the component with the
 * TrackableBehaviour on the same object, and Vuforia then calls OnTrackableStateChanged on each
 * status change, which picks between OnTrackingFound and OnTrackingLost. On each find, one random
 * variant number selects both a sound from the shared AudioManager and a matching clip on every
 * child Animation.
 */
using UnityEngine;

public class AnimationTrackeableEventHandler : MonoBehaviour, Vuforia.ITrackableEventHandler
{

    Vuforia.TrackableBehaviour mTrackableBehaviour;

    /// <summary>
    /// Number of variants. The random pick runs from 1 to this value inclusive, so a sound and an
    /// animation clip must exist for each number.
    /// </summary>
    public int AnimationCount;

    /// <summary>
    /// Prefix of the sound names, with the variant number appended: prefix "X" with pick 2 loads
    /// "X2".
    /// </summary>
    public string SoundName;

    // Use this for initialization
    void Start()
    {
        mTrackableBehaviour = GetComponent<Vuforia.TrackableBehaviour>();
        // Without a TrackableBehaviour on the same object no events arrive, and the content stays
        // as the scene set it.
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
    }

    public void OnTrackableStateChanged(
                                        Vuforia.TrackableBehaviour.Status previousStatus,
                                        Vuforia.TrackableBehaviour.Status newStatus)
    {
        if (newStatus == Vuforia.TrackableBehaviour.Status.DETECTED ||
            newStatus == Vuforia.TrackableBehaviour.Status.TRACKED ||
            newStatus == Vuforia.TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            // A switch between these statuses is no new find, so nothing starts again.
            if (previousStatus != Vuforia.TrackableBehaviour.Status.DETECTED &&
                previousStatus != Vuforia.TrackableBehaviour.Status.TRACKED &&
                previousStatus != Vuforia.TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                OnTrackingFound();
            }
        }
        else
        {
            // Any status outside the three found ones hides everything, even if it was already
            // hidden.
            OnTrackingLost();
        }
    }

    void OnTrackingFound()
    {
        // The true argument includes inactive children, so content under disabled objects is
        // switched as well.
        Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
        Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);
        Animation[] anims = GetComponentsInChildren<Animation>(true);

        // Enable rendering:
        foreach (Renderer component in rendererComponents)
        {
            component.enabled = true;
        }

        // Enable colliders:
        foreach (Collider component in colliderComponents)
        {
            component.enabled = true;
        }

        // Integer Random.Range excludes its upper bound, so with AnimationCount 3 the result is 1,
        // 2 or 3.
        int index = Random.Range(1, AnimationCount + 1);

        GameManager.Audio.PlayUISound(SoundName + index, 1f);

        foreach (Animation anim in anims)
        {
            // With index 2, each Animation plays the clip named "Anim02".
            anim.Play("Anim0" + index);
        }

        Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
    }

    void OnTrackingLost()
    {
        Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
        Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);
        Animation[] anims = GetComponentsInChildren<Animation>(true);

        // Disable rendering:
        foreach (Renderer component in rendererComponents)
        {
            component.enabled = false;
        }

        // Disable colliders:
        foreach (Collider component in colliderComponents)
        {
            component.enabled = false;
        }

        // Stops every sound on the shared UI sound source, not only the one this target started.
        GameManager.Audio.StopSounds();

        foreach (Animation anim in anims)
        {
            anim.Stop();
        }

        Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
    }
}
