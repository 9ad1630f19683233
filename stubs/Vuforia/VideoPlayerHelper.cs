// Stand-in for the AR camera SDK's native video player, a device that cannot run here. The
// placeholder files hold no real video, so every clip that loads lasts ClipLength seconds of game time.
using System;
using System.IO;
using UnityEngine;

public class VideoPlayerHelper
{
    public enum MediaType
    {
        ON_TEXTURE_FULLSCREEN
    }

    public enum MediaState
    {
        REACHED_END,
        PAUSED,
        STOPPED,
        PLAYING,
        READY,
        NOT_READY,
        PLAYING_FULLSCREEN,
        ERROR
    }

    public const float ClipLength = 3f;

    private string m_Filename;
    private MediaState m_State = MediaState.NOT_READY;
    private float m_Position;
    private float m_Volume = 1f;

    public void SetFilename(string filename)
    {
        m_Filename = filename;
    }

    public bool Init(bool isMetalRendering)
    {
        return true;
    }

    public bool Load(string filename, MediaType requestedType, bool playOnTextureImmediately, float seekPosition)
    {
        m_Filename = filename;
        m_State = File.Exists(filename) ? MediaState.READY : MediaState.ERROR;
        return m_State == MediaState.READY;
    }

    public MediaState GetStatus()
    {
        if (m_State == MediaState.PLAYING && GetCurrentPosition() >= ClipLength)
        {
            m_State = MediaState.REACHED_END;
            m_Position = ClipLength;
            Debug.Log("[video] " + Path.GetFileName(m_Filename) + " reached its end");
        }
        return m_State;
    }

    public MediaState UpdateVideoData()
    {
        return GetStatus();
    }

    public void Play(bool fullScreen, float seekPosition)
    {
        if (m_State != MediaState.ERROR && m_State != MediaState.NOT_READY)
        {
            // Unlike the SDK's player, which follows decoding, progress here follows game time:
            // seeking to 1 s at time 10 stores -9, so at time 12 GetCurrentPosition reads 3 s,
            // ClipLength.
            m_Position = seekPosition - Time.time;
            m_State = MediaState.PLAYING;
            Debug.Log("[video] " + Path.GetFileName(m_Filename) + " plays from " + Debug.Format(seekPosition) + " s at volume " + Debug.Format(m_Volume));
        }
    }

    public void Pause()
    {
        if (GetStatus() == MediaState.PLAYING)
        {
            m_Position = GetCurrentPosition();
            m_State = MediaState.PAUSED;
            Debug.Log("[video] " + Path.GetFileName(m_Filename) + " paused");
        }
    }

    public void Stop()
    {
        m_Position = 0f;
        m_State = MediaState.STOPPED;
        Debug.Log("[video] " + Path.GetFileName(m_Filename) + " stopped");
    }

    public void Unload()
    {
        m_State = MediaState.NOT_READY;
    }

    public void SetVolume(float value)
    {
        m_Volume = value;
    }

    public float GetCurrentPosition()
    {
        return m_State == MediaState.PLAYING ? m_Position + Time.time : m_Position;
    }

    public bool IsPlayableOnTexture()
    {
        return true;
    }

    public void SetVideoTexturePtr(IntPtr texturePtr)
    {
    }

    public int GetVideoWidth()
    {
        return 0;
    }

    public int GetVideoHeight()
    {
        return 0;
    }
}
