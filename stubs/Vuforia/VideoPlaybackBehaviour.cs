// Stand-in for the AR camera SDK's behaviour that plays a video on an image target, with its own
// player, loaded from its Awake (VideoPath is relative to the app data folder).
using UnityEngine;

public class VideoPlaybackBehaviour : MonoBehaviour
{
    public string VideoPath;
    public bool AutoPlay = true;

    public VideoPlayerHelper VideoPlayer { get; private set; }

    public VideoPlayerHelper.MediaState CurrentState
    {
        get { return VideoPlayer.GetStatus(); }
    }

    void Awake()
    {
        string path = Application.persistentDataPath + "/" + VideoPath;
        VideoPlayer = new VideoPlayerHelper();
        VideoPlayer.SetFilename(path);
        VideoPlayer.Init(false);
        VideoPlayer.Load(path, VideoPlayerHelper.MediaType.ON_TEXTURE_FULLSCREEN, false, 0f);
    }

    public void Play(bool fullScreen, float seekPosition)
    {
        VideoPlayer.Play(fullScreen, seekPosition);
    }

    public void Stop()
    {
        VideoPlayer.Stop();
    }
}
