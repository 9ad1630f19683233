/*
 * Reacts to a Vuforia image target being found or lost. On a new find it shows the target's own
 * renderer, the listed vortex renderers and the colliders, and may start the child video. When
 * that video starts, it also plays the vortex animations and, after VortexDuration seconds, begins
 * a ghost cycle. In that cycle SpawnGhost and HideGhost schedule each other through Invoke and
 * share CurrentGhost as the index of the ghost on screen. On loss, everything is hidden, pending
 * invokes, animations and sounds are stopped, and a playing video is stopped. Update then pauses
 * the video once tracking has been lost for more than two seconds.
 */
using UnityEngine;

public class VortexTrackableEventHandler : MonoBehaviour,
                                                Vuforia.ITrackableEventHandler
{
    #region PRIVATE_MEMBER_VARIABLES
    private Vuforia.TrackableBehaviour mTrackableBehaviour;
    /// <summary>
    /// Update does nothing until the first find, so the loss call made from Start never triggers
    /// the delayed pause.
    /// </summary>
    private bool mHasBeenFound = false;
    private bool mLostTracking = false;
    private float mSecondsSinceLost = 0;
    /// <summary>
    /// Index into GhostAnimation of the ghost being shown. It is reset to 0 on each find and
    /// advanced by HideGhost.
    /// </summary>
    private int CurrentGhost = 0;
    #endregion // PRIVATE_MEMBER_VARIABLES

    #region Public_VARIABLE
    /// <summary>
    /// Seconds the vortex runs. It sets both the speed of the vortex clip and the delay before the
    /// first ghost.
    /// </summary>
    public float VortexDuration = 0;
    public Animation[] GhostAnimation; 
    public Animation[] VortexAnimation;
    public Renderer[] VortexRenderer;
    #endregion


    #region MONOBEHAVIOUR_METHODS
    void Start()
    {
        // Start registers for tracking callbacks and then calls OnTrackingLost, so all content
        // stays hidden until the first detection.
        mTrackableBehaviour = GetComponent<Vuforia.TrackableBehaviour>();
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }

        // Pause the video if it was not found
        OnTrackingLost();
    }

    void Update()
    {
        if (mHasBeenFound && mLostTracking)
        {
            // The check runs before deltaTime is added. Clearing mLostTracking makes the pause
            // happen once per loss instead of on every frame.
            if (mSecondsSinceLost > 2)
            {
                VideoPlaybackBehaviour vpb = GetComponentInChildren<VideoPlaybackBehaviour>();
                if (vpb != null)
                {
                    if (vpb.CurrentState == VideoPlayerHelper.MediaState.PLAYING)
                    {
                        vpb.VideoPlayer.Pause();
                    }
                }
                mLostTracking = false;
            }
            mSecondsSinceLost += Time.deltaTime;
        }
    }

    #endregion // MONOBEHAVIOUR_METHODS

    #region PUBLIC_METHODS
    /// <summary>
    /// Implementation of the ITrackableEventHandler function called when the
    /// tracking state changes.
    /// </summary>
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
            // Every status outside the three found ones counts as a loss. A repeated loss status
            // runs the hiding again.
            OnTrackingLost();
        }
    }
    #endregion // PUBLIC_METHODS




    #region PRIVATE_METHODS
    private void OnTrackingFound()
    {
        // Only this object's renderer and the VortexRenderer entries are turned on, so ghost
        // renderers stay hidden until SpawnGhost enables them.
        Collider[] colliderComponents = GetComponentsInChildren<Collider>();
        if (GetComponent<Renderer>() != null)
        {
            GetComponent<Renderer>().enabled = true;
        }
        foreach (Renderer r in VortexRenderer)
        {
            r.enabled = true;
        }
        foreach (Collider component in colliderComponents)
        {
            component.enabled = true;
        }

        Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
        // Starting at 0 means every new find replays the ghosts from the first one.
        CurrentGhost = 0;
        // Start the video
        VideoPlaybackBehaviour vpb = GetComponentInChildren<VideoPlaybackBehaviour>();
        Debug.Log(vpb);
        if (vpb != null && vpb.AutoPlay)
        {
            Debug.Log(vpb.VideoPlayer.IsPlayableOnTexture());
            Debug.Log("O.o " + vpb.VideoPlayer.GetStatus());
            if (vpb.VideoPlayer.IsPlayableOnTexture())
            {
                VideoPlayerHelper.MediaState state = vpb.VideoPlayer.GetStatus();
                Debug.Log(state);
                // NOT_READY is accepted as well, so detection can start a video before it has
                // reported ready, and REACHED_END, so a clip that has ended starts again.
                if (state == VideoPlayerHelper.MediaState.PAUSED ||
                    state == VideoPlayerHelper.MediaState.READY ||
                    state == VideoPlayerHelper.MediaState.STOPPED ||
                    state == VideoPlayerHelper.MediaState.NOT_READY ||
                    state == VideoPlayerHelper.MediaState.REACHED_END)
                {
                    // Other playing videos are paused before this one starts.
                    PauseOtherVideos(vpb);

                    vpb.Play(false, 0.0f);

                    foreach(Animation anim in VortexAnimation)
                    {
                        // The speed is the inverse of the duration. With VortexDuration 4 the clip
                        // runs at 0.25, so a one-second VortexAnim lasts four seconds.
                        anim["VortexAnim"].speed = 1 / VortexDuration;
                        anim.Play();
                    }

                    // The first ghost appears once the vortex has played through.
                    Invoke("SpawnGhost", VortexDuration);
                }
            }
        }
        // This is set even when no video started, so a later loss still arms the delayed pause in
        // Update.
        mHasBeenFound = true;
        mLostTracking = false;
    }

    private void OnTrackingLost()
    {
        // Unlike the found path, this hides every renderer and collider under the target, ghosts
        // included.
        Renderer[] rendererComponents = GetComponentsInChildren<Renderer>();
        Collider[] colliderComponents = GetComponentsInChildren<Collider>();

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
        // Cancelling the pending calls keeps a ghost from appearing on a hidden target and ends
        // the spawn and hide cycle.
        CancelInvoke("SpawnGhost");
        CancelInvoke("HideGhost");

        foreach (Animation anim in VortexAnimation)
        {
            anim.Stop();
        }

        GameManager.Audio.StopSounds();
        foreach (Animation anim in GhostAnimation)
        {
            anim.Stop();
        }
        // Pause the video
        VideoPlaybackBehaviour vpb = GetComponentInChildren<VideoPlaybackBehaviour>();
        if (vpb != null)
        {
            VideoPlayerHelper.MediaState state = vpb.VideoPlayer.GetStatus();
            if (state == VideoPlayerHelper.MediaState.PLAYING ||
                state == VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN)
            {
                vpb.Stop();
            }
        }
        Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
        // Starts the timer that Update uses to pause the video after two seconds.
        mLostTracking = true;
        mSecondsSinceLost = 0;
    }

    private void SpawnGhost()
    {
        Renderer[] rendererComponents = GhostAnimation[CurrentGhost].
                                            GetComponentsInChildren<Renderer>();
        foreach (Renderer component in rendererComponents)
        {
            component.enabled = true;
        }

        // Each index from 0 to 3 pairs a sound with an animation clip, then schedules HideGhost
        // after that clip's length.
        switch (CurrentGhost)
        {
            case 0:
                GameManager.Audio.PlayUISound("Marshmallow03", 1f);
                GhostAnimation[CurrentGhost].Play("Anim03");
                Invoke("HideGhost", GhostAnimation[CurrentGhost]["Anim03"].length);
                break;
            case 1:
                GameManager.Audio.PlayUISound("Slimer01", 1f);
                GhostAnimation[CurrentGhost].Play("Anim01"); 
                Invoke("HideGhost", GhostAnimation[CurrentGhost]["Anim01"].length);
                break;
            case 2:
                GameManager.Audio.PlayUISound("Slimer03", 1f);
                GhostAnimation[CurrentGhost].Play("Anim03");
                Invoke("HideGhost", GhostAnimation[CurrentGhost]["Anim03"].length);
                break;
            case 3:
                GameManager.Audio.PlayUISound("Marshmallow01", 1f);
                GhostAnimation[CurrentGhost].Play("Anim01"); 
                Invoke("HideGhost", GhostAnimation[CurrentGhost]["Anim01"].length);
                break;
        }
    }

    private void HideGhost()
    {
        Renderer[] rendererComponents = GhostAnimation[CurrentGhost].
                                             GetComponentsInChildren<Renderer>();

        // disable rendering:
        foreach (Renderer component in rendererComponents)
        {
            component.enabled = false;
        }

        GhostAnimation[CurrentGhost].Stop();
        // The index wraps around the array: with four ghosts, index 3 becomes (3 + 1) % 4 = 0.
        CurrentGhost = (CurrentGhost + 1) % GhostAnimation.Length;

        // A three-second gap separates one ghost from the next.
        Invoke("SpawnGhost", 3f);
    }

    private void PauseOtherVideos(VideoPlaybackBehaviour currentVideo)
    {
        // Searches the whole scene, not just this target, and pauses each other video whose state
        // is PLAYING.
        VideoPlaybackBehaviour[] videos = (VideoPlaybackBehaviour[])FindObjectsOfType(typeof(VideoPlaybackBehaviour));
        foreach (VideoPlaybackBehaviour video in videos)
        {
            if (video != null && video != currentVideo && video.VideoPlayer != null && video.CurrentState == VideoPlayerHelper.MediaState.PLAYING)
            {
                video.VideoPlayer.Pause();
            }
        }
    }
    #endregion //PRIVATE_METHODS
}
