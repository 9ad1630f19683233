/*
 * Plays a video file from the app's persistent data folder onto a RawImage in a UI view. On each
 * render, OnRenderObject calls LoadVideoLoop. On the first frames that call creates, initializes
 * and loads the native player helper. On later frames it builds the texture and hands over its
 * native pointer, which sets prepared. Initialize starts the PlayVideo coroutine, which waits for
 * prepared, starts playback and shows the canvas group. From then on OnRenderObject either loops
 * playback or ends it and raises VideoEnd. The pause hook and DeInitialize clear isPlaying
 * whenever they pause, so a held video is not taken for a finished one.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// This class is properly playing video on a UI panel.
/// </summary>
public class UIPlayVideo : UIView
{
    #region EXTERNAL_FIELDS
    public string VideoPath;
    public bool Loop;
    #endregion // EXTERNAL_FIELDS

    #region PRIVATE_FIELDS
    protected VideoPlayerHelper VideoPlayer;
    protected Texture2D VideoTexture;
    protected bool isPlayableOnTexture;
    protected RawImage VideoImage;
    protected bool initialized;
    /// <summary>
    /// Set by LoadVideoLoop once the texture pointer has been handed over. PlayVideo and every
    /// per-frame check wait on it.
    /// </summary>
    protected bool prepared;
    /// <summary>
    /// True while this view expects playback to run. OnRenderObject treats a non-playing state with
    /// this flag set as the end of the clip.
    /// </summary>
    protected bool isPlaying;
    protected bool Paused;
    #endregion // PRIVATE_FIELDS

    #region PROTECTED_MEMBERS
    [Serializable]
    public class VideoEndEvent : UnityEvent { }

    public VideoEndEvent VideoEnd;
    protected VideoPlayerHelper.MediaType MediaType = VideoPlayerHelper.MediaType.ON_TEXTURE_FULLSCREEN;
    #endregion //PROTECTED_MEMBERS

    #region MONOBEHAVIOUR_METHODS
    /// <summary>
    /// Called by Unity when the application is started.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // LoadVideoLoop assigns the video texture to this RawImage, so the component must sit on
        // the same object.
        VideoImage = GetComponent<RawImage>();
    }

    /// <summary>
    /// Pause and start the video player when the app is pause and resumed
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (VideoPlayer != null && prepared)
        {
            VideoPlayerHelper.MediaState state = VideoPlayer.UpdateVideoData();

            if (pauseStatus)
            {
                if (state == VideoPlayerHelper.MediaState.PLAYING ||
                    state == VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN)
                {
                    VideoPlayer.Pause();
                    // Clearing isPlaying stops OnRenderObject from reading the paused state as an
                    // end and firing VideoEnd. Paused tells the resume branch to restart the
                    // video.
                    isPlaying = false;
                    Paused = true;
                }
            }
            else
            {
                // Paused is set only by the pause branch above. A looping video resumes here only
                // while isPlaying, which DeInitialize clears when its view closes.
                if ((Loop && isPlaying) || Paused)
                {
                    // Only resume if the video was playing before the pause
                    if (state == VideoPlayerHelper.MediaState.PAUSED ||
                        state == VideoPlayerHelper.MediaState.READY ||
                        state == VideoPlayerHelper.MediaState.STOPPED)
                    {
                        VideoPlayer.Play(false, VideoPlayer.GetCurrentPosition());
                        isPlaying = true;
                        Paused = false;
                    }
                }
            }
        }
    }

    private void OnRenderObject()
    {
        // Runs on every render, so setup moves forward one stage per frame: first init and load,
        // then texture preparation once the player reports a usable state.
        LoadVideoLoop();

        if (VideoPlayer != null && prepared)
        {
            VideoPlayerHelper.MediaState state = VideoPlayer.UpdateVideoData();
            if (state == VideoPlayerHelper.MediaState.PLAYING ||
                state == VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN)
            {
                // While the native player is drawing into the texture, this resets Unity's cached
                // render state every frame.
                GL.InvalidateState();
            }
            else if (isPlaying && Loop)
            {
                // A looping clip that has left the playing states restarts from zero on the same
                // frame.
                VideoPlayer.Play(false, 0.0f);
            }
            else if (isPlaying)
            {
                // On a non-looping end, the view is marked closed and isPlaying is cleared first,
                // so VideoEnd fires only once per playback.
                m_state = ViewState.Closed;
                isPlaying = false;
                if (VideoEnd != null)
                    VideoEnd.Invoke();
            }
        }
    }
    #endregion //MONOBEHAVIOUR_METHODS

    #region INTERNAL_METHODS
    /// <summary>
    /// Start the video playback
    /// </summary>
    protected override void Initialize()
    {
        Debug.Log("Show Video");
        // Playback can't start here, because preparation takes several render frames. The
        // coroutine waits for it.
        StartCoroutine(PlayVideo());

    }

    /// <summary>
    /// Paused stays false and isPlaying is cleared here, so resuming the app does not restart this video.
    /// </summary>
    protected override void DeInitialize()
    {
        if (VideoPlayer != null && prepared)
        {
            VideoPlayerHelper.MediaState state = VideoPlayer.UpdateVideoData();
            if (state == VideoPlayerHelper.MediaState.PLAYING ||
                state == VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN)
            {
                VideoPlayer.Pause();
                // Clearing isPlaying also stops OnRenderObject from firing VideoEnd or looping the
                // paused video.
                isPlaying = false;
            }
        }

    }

    public void Unload()
    {
        VideoPlayer.Unload();
    }
    #endregion // INTERNAL_METHODS

    #region PRIVATE_METHODS

    /// <summary>
    /// Start the video playback, this requires waiting until
    /// the video has been prepared.
    /// </summary>
    System.Collections.IEnumerator PlayVideo()
    {
        while (!prepared)
        {
            yield return 0;
        }
        Debug.Log("IsPlaying;: " + isPlaying);
        if (!isPlaying)
        {
            // The two branches start playback the same way. Any of PAUSED, READY, STOPPED,
            // NOT_READY or REACHED_END starts the video from zero at the game's sound volume. Any
            // other state leaves isPlaying false.
            VideoPlayerHelper.MediaState state = VideoPlayer.GetStatus();
            Debug.Log(state.ToString());
			if (state == VideoPlayerHelper.MediaState.PAUSED || state == VideoPlayerHelper.MediaState.READY || state == VideoPlayerHelper.MediaState.STOPPED)
            {
                Debug.Log("PlayVideo: " + VideoPath);
                VideoPlayer.SetVolume(GameManager.Audio.SoundVolume);
                VideoPlayer.Play(false, 0.0f);
                isPlaying = true;
            } else if (state == VideoPlayerHelper.MediaState.NOT_READY || state == VideoPlayerHelper.MediaState.REACHED_END)
            {
                Debug.Log("PlayVideo: " + VideoPath);
                VideoPlayer.SetVolume(GameManager.Audio.SoundVolume);
                VideoPlayer.Play(false, 0.0f);
                isPlaying = true;
            }
        }
        if (isPlaying)
        {
            // The canvas group is shown and made clickable only when playback has started.
            // Otherwise it is left as it was.
            Group.alpha = 1;
            Group.blocksRaycasts = true;

        }
    }

    protected void LoadVideoLoop()
    {
        if (!initialized)
        {
            if (VideoPlayer == null)
            {
                VideoPlayer = new VideoPlayerHelper();
                // The path is prefixed only once, because this line runs only while the helper is
                // null. For example, "clip.mp4" becomes the persistent data path followed by
                // "/clip.mp4".
                VideoPath = Application.persistentDataPath + "/" + VideoPath;
            }
			VideoPlayer.SetFilename (VideoPath);
            Debug.Log("Start video: " + VideoPath);

            bool isMetalRendering = Vuforia.VuforiaRenderer.Instance.
                                            GetRendererAPI() == Vuforia.VuforiaRenderer.RendererAPI.METAL;

            // Initialize
            if (!VideoPlayer.Init(isMetalRendering))
            {
                // If Init fails, initialized stays false, and the next render retries Init with
                // the same helper and path.
                Debug.Log("Could not initialize video player");
            }
            else
            {
                initialized = true;
            }


            // Load
            if (initialized && !VideoPlayer.Load(VideoPath, MediaType, false, 0))
            {
                // A failed load still leaves initialized set, so later frames move on to polling
                // the status.
                Debug.Log("Could not load video '" + VideoPath + "' for media type " + MediaType);
            }
        }
        else if (!prepared)
        {
            VideoPlayerHelper.MediaState status = VideoPlayer.GetStatus();

            // This relies on the order of MediaState: any state declared before ERROR counts as
            // usable.
            if (status < VideoPlayerHelper.MediaState.ERROR)
            {
                bool isMetalRendering = Vuforia.VuforiaRenderer.Instance.
                                             GetRendererAPI() == Vuforia.VuforiaRenderer.RendererAPI.METAL;
                InitVideoTexture(isMetalRendering);
                VideoImage.texture = VideoTexture;
                isPlayableOnTexture = VideoPlayer.IsPlayableOnTexture();

                // If the video can't play on a texture, prepared stays false. The next frame then
                // rebuilds the texture, destroying the old one, and checks again.
                if (isPlayableOnTexture)
                {
                    VideoPlayer.SetVideoTexturePtr(VideoTexture.GetNativeTexturePtr());
                    prepared = true;
                }
            }
        }
    }

    private void InitVideoTexture(bool isMetalRendering)
    {
        var width = VideoPlayer.GetVideoWidth();
        var height = VideoPlayer.GetVideoHeight();

        if (VideoTexture != null)
        {
            Destroy(VideoTexture);
        }

        // On Metal the texture is sized to the video and uses BGRA32. On other APIs it is created
        // empty, at 0 by 0, in RGB565. Either way the native player receives its pointer.
        VideoTexture = isMetalRendering
            ? new Texture2D(width, height, TextureFormat.BGRA32, false)
            : new Texture2D(0, 0, TextureFormat.RGB565, false);

        VideoTexture.filterMode = FilterMode.Bilinear;
        VideoTexture.wrapMode = TextureWrapMode.Clamp;
    }
    #endregion // PRIVATE_METHODS
}
