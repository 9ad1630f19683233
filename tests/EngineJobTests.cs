/*
 * Drives the engine-side classes directly in one process. Each test builds game objects and calls
 * the audio, saved-value, view, photo, video and state APIs. It advances simulated time with Wait
 * or Engine.Step, then checks object state or the printed Output log. StartManagers, from the
 * EngineTest base, returns the object whose components the audio and video tests use. Saved values
 * and photos land under DataFolder. The helpers at the end build inactive windows, video panels
 * over an empty file and one-frame logging coroutines, and RuleTests reuses them.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Jobs 11 to 17, through their classes in this process on the engine stand-in.
public class EngineJobTests : EngineTest
{
    [Fact]
    public void AudioManagerPlaysMusicAmbientUiAnd3DSoundsAndStops()
    {
        AudioManager audio = StartManagers().GetComponent<AudioManager>();
        GameObject ghost = new GameObject("Ghost");

        // Each call prints an [audio] line with the channel, clip, volume and whether it loops,
        // and the asserts below read those lines.
        audio.PlayMusic("GeneralMusic");
        audio.PlayAmbient("VisorMusic", 0.5f);
        audio.PlayUISound("UISound");
        audio.Play3DSound(ghost, Resources.Load<AudioClip>("Audio/SFX/Success"));
        audio.StopMusic();

        Assert.Contains("[audio] Music plays GeneralMusic at volume 1, looping", Output.ToString());
        // Ambient was asked for at 0.5, yet the line expected here says 0.35, so the manager
        // scales the volume it is given.
        Assert.Contains("[audio] Ambient plays VisorMusic at volume 0.35, looping", Output.ToString());
        Assert.Contains("[audio] Sounds plays UISound at volume 0.8, once", Output.ToString());
        Assert.Contains("[audio] 3DSound plays Success at volume 0.8, once", Output.ToString());
        Assert.Contains("[audio] Music stops", Output.ToString());
        // The 3D sound puts an AudioSource under the target object, and 0.6 s later that one-shot
        // source has been removed again.
        Assert.NotNull(ghost.transform.GetComponentInChildren<AudioSource>());
        Wait(0.6f);
        Assert.Null(ghost.transform.GetComponentInChildren<AudioSource>());
    }

    [Fact]
    public void ButtonSoundPlaysOnTapOfAnInteractableControl()
    {
        StartManagers();
        // Taps are routed through an EventSystem, so one has to exist before Engine.Tap.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        GameObject button = new GameObject("Button");
        button.AddComponent<Button>();
        button.AddComponent<UIButtonSound>();
        // One step lets the new components start before the tap arrives.
        Engine.Step();

        Engine.Tap(button);

        Assert.Contains("[audio] Sounds plays UISound", Output.ToString());
    }

    [Fact]
    public void SavedValuesAreSetIncrementedToggledSavedAndLoaded()
    {
        GameManager.SetGlobalVar("Name", "Ana");
        // Score starts unset and ends at 0 + 2 + 3 = 5. Time takes a float increment, and Flag
        // toggles from unset to true.
        GameManager.IncrementGlobalVar("Score", 2);
        GameManager.IncrementGlobalVar("Score", 3);
        GameManager.IncrementGlobalVar("Time", 0.5f);
        GameManager.ToogleGlobalBoolVar("Flag");
        GameManager.SaveData();
        // Score is overwritten after the save, so reading 5 later proves LoadData replaced it with
        // the saved value.
        GameManager.SetGlobalVar("Score", 0);

        GameManager.LoadData();

        Assert.Equal(5, GameManager.GetGlobalVar<int>("Score"));
        Assert.Equal(0.5f, GameManager.GetGlobalVar<float>("Time"));
        Assert.Equal("Ana", GameManager.GetGlobalVar("Name"));
        Assert.True(GameManager.GetGlobalVar<bool>("Flag"));
        // After clearing, a second load is expected to leave Name null.
        GameManager.ClearGlobalVars();
        GameManager.LoadData();
        Assert.Null(GameManager.GetGlobalVar("Name"));
    }

    [Fact]
    public void GetUIFindsAViewAndKeepsItUntilTheCacheIsReset()
    {
        UIWindowView view = new GameObject("Window").AddComponent<UIWindowView>();

        Assert.Same(view, GameManager.GetUI<UIWindowView>());
        view.gameObject.SetActive(false);
        // Deactivating the view does not drop it, because the cached reference is still returned.
        Assert.Same(view, GameManager.GetUI<UIWindowView>());
        GameManager.ResetViewsCache();
        // Once the cache is reset, the same view, now inactive, is no longer found.
        Assert.Null(GameManager.GetUI<UIWindowView>());
    }

    [Fact]
    public void PhotosAreSavedListedLoadedDatedAndDeleted()
    {
        Texture2D photo = new Texture2D(3, 2, TextureFormat.ARGB32, false);
        // The six red values run 0, 40, ..., 200, all distinct, so the pixel-for-pixel compare
        // catches any reordering or loss on the round trip.
        Color32[] pixels = Enumerable.Range(0, 6).Select(i => new Color32((byte)(i * 40), 10, 20, 255)).ToArray();
        photo.SetPixels32(pixels);

        GameManager.SavePhoto(photo);
        // Assert.Single checks that exactly one photo exists and returns its path.
        string saved = Assert.Single(GameManager.GetPhotoList());
        Texture2D loaded = GameManager.LoadPhoto(saved);

        Assert.Equal(Path.Combine(DataFolder, "Photos"), Path.GetDirectoryName(saved));
        Assert.Equal(3, loaded.width);
        Assert.Equal(pixels, loaded.GetPixels32());
        Assert.Equal(System.DateTime.Today, GameManager.GetPhotoDate(saved).Date);
        GameManager.DeletePhoto(saved);
        Assert.Empty(GameManager.GetPhotoList());
    }

    [Fact]
    public void ViewsShowAndCloseThroughTheRootPushAndModalStack()
    {
        UIWindowView root = Window("Root"), pushed = Window("Pushed"), modal = Window("Modal");

        // Root shows first. The push hides it, and the modal leaves the pushed view visible
        // beneath, so the expected active flags are false, true, true.
        root.ShowView(ViewTransitionType.Root);
        pushed.ShowView(ViewTransitionType.Push);
        modal.ShowView(ViewTransitionType.Modal);
        Engine.Step();
        Assert.Equal(new[] { false, true, true }, new[] { root, pushed, modal }.Select(v => v.gameObject.activeSelf));
        Assert.True(modal.isTopView);

        // Closing the modal and then the pushed view unwinds back to root, which becomes active,
        // top and Idle.
        modal.CloseView();
        pushed.CloseView();
        Engine.Step();
        Assert.Equal(new[] { true, false, false }, new[] { root, pushed, modal }.Select(v => v.gameObject.activeSelf));
        Assert.True(root.isTopView);
        Assert.Equal(ViewState.Idle, root.State);
    }

    [Fact]
    public void VideoPanelPlaysToItsEndOnceAndPausesWithTheApp()
    {
        StartManagers();
        UIPlayVideo video = Video("Clip", false);
        int ends = 0;
        video.VideoEnd.AddListener(() => ends++);

        video.ShowView();
        // Only unpaused time counts. One second before the pause plus 2.5 s after it reach the
        // end, while the 4 s paused add nothing.
        Wait(1f);
        Engine.Broadcast("OnApplicationPause", true);
        Wait(4f);
        Assert.Equal(0, ends);
        Engine.Broadcast("OnApplicationPause", false);
        Wait(2.5f);
        Assert.Equal(1, ends);
        // A further 4 s brings no second end, so a non-looping clip raises VideoEnd once per
        // showing.
        Wait(4f);
        Assert.Equal(1, ends);
        Assert.Contains("[video] Clip.mp4 paused", Output.ToString());
        Assert.Equal(1f, video.Group.alpha);
        // Showing the panel again plays it from the start, and 3.5 s brings the second end.
        video.ShowView();
        Wait(3.5f);
        Assert.Equal(2, ends);
    }

    [Fact]
    public void StatesManagerRunsOneNamedStateAtATime()
    {
        List<string> log = new List<string>();
        StatesManager states = new GameObject("States").AddComponent<StatesManager>();
        foreach (string name in new[] { "Idle", "Run" })
        {
            // The begin and end coroutines log once and yield a frame, while update logs every
            // frame. log.Distinct collapses the repeated update lines.
            states.AddState(name, () => Note(log, "begin " + name), () => log.Add("update " + name), () => Note(log, "end " + name));
        }

        states.State = "Idle";
        Wait(0.5f);
        states.State = "Run";
        Wait(0.5f);

        Assert.Equal("Run", states.State);
        Assert.Equal(new[] { "begin Idle", "update Idle", "end Idle", "begin Run", "update Run" }, log.Distinct());
        // StateTime counts from Run's begin, so it falls within the 0.5 s waited.
        Assert.InRange(states.StateTime, 0.2f, 0.5f);
        Assert.True(states.HasState("Idle"));
        states.RemoveState("Idle");
        Assert.False(states.HasState("Idle"));
        // ExitState leaves the manager in the state named Empty after a frame.
        states.ExitState();
        Wait(0.2f);
        Assert.Equal("Empty", states.State);
    }

    /// <summary>
    /// Logs the entry and yields once, so as a state's begin or end it finishes on the next frame.
    /// </summary>
    internal static IEnumerator Note(List<string> log, string entry)
    {
        log.Add(entry);
        yield return 0;
    }

    internal static UIWindowView Window(string name)
    {
        GameObject go = new GameObject(name);
        // The object is deactivated before the view is added, so the view starts hidden until
        // ShowView activates it.
        go.SetActive(false);
        return go.AddComponent<UIWindowView>();
    }

    internal static UIPlayVideo Video(string name, bool loop)
    {
        // An empty .mp4 is written under the persistent data folder so the file exists. VideoPath
        // is relative to that folder, and VideoEnd is assigned so listeners can be added.
        string folder = Path.Combine(Application.persistentDataPath, "Videos");
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, name + ".mp4"), new byte[0]);
        GameObject go = new GameObject(name, typeof(RawImage));
        UIPlayVideo video = go.AddComponent<UIPlayVideo>();
        video.VideoPath = "Videos/" + name + ".mp4";
        video.Loop = loop;
        video.VideoEnd = new UIPlayVideo.VideoEndEvent();
        return video;
    }
}
