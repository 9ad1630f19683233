/*
 * Checks, one rule at a time, the behaviour the jobs depend on, in the same in-process setup as
 * EngineJobTests. It covers typed global values and empty save files, the watermark blend on
 * upload, and the root, push and modal view stack. It also covers notification and alert
 * lifetimes, the loader's scene history, state queueing, the clip cache, mute persistence, video
 * looping, button sounds and the tracking handlers. The private helpers at the end supply a slow
 * begin coroutine, a view that records notification results and an AudioManager subclass exposing
 * SoundsCache. GalleryRuleTests instead drives the host through HostRun to check deletes in the
 * gallery.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vuforia;
using Xunit;

// The rules that the jobs rest on, related cases grouped.
public class RuleTests : EngineTest
{
    [Fact]
    public void GlobalValuesKeepTheirStoredTypeAndDefaults()
    {
        GameManager.IncrementGlobalVar("Lives", 3);
        GameManager.ToogleGlobalBoolVar("Seen");

        // The increment stored Lives as an int, and reading it as float throws rather than
        // converting.
        Assert.Throws<InvalidCastException>(() => GameManager.GetGlobalVar<float>("Lives"));
        // A missing key gives the type default, or the fallback when one is passed.
        Assert.Equal(0, GameManager.GetGlobalVar<int>("Missing"));
        Assert.Equal(7, GameManager.GetGlobalVar("Missing", 7));
        Assert.True(GameManager.GetGlobalVar<bool>("Seen"));
        // A second toggle turns the stored true back to false.
        GameManager.ToogleGlobalBoolVar("Seen");
        Assert.False(GameManager.GetGlobalVar<bool>("Seen"));
    }

    [Fact]
    public void LoadFromAnEmptyFileKeepsTheValues()
    {
        GameManager.SetGlobalVar("Name", "Ana");
        // An empty save file makes LoadData print a failure and keep the in-memory values as they
        // were.
        File.WriteAllBytes(Path.Combine(DataFolder, "LocalData.dat"), new byte[0]);

        GameManager.LoadData();

        Assert.Equal("Ana", GameManager.GetGlobalVar("Name"));
        Assert.Contains("Failed to load", Output.ToString());
    }

    [Fact]
    public void UploadBlendsTheWatermarkIntoTheBottomRightCorner()
    {
        GameManager manager = StartManagers().GetComponent<GameManager>();
        Texture2D mark = new Texture2D(2, 1, TextureFormat.ARGB32, false);
        // The 2x1 mark is half-transparent white on the left and opaque red on the right.
        mark.SetPixels32(new[] { new Color32(255, 255, 255, 128), new Color32(255, 0, 0, 255) });
        // The private m_WaterMark field is set by reflection so the upload uses this small mark.
        typeof(GameManager).GetField("m_WaterMark", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, mark);
        Texture2D photo = new Texture2D(4, 2, TextureFormat.ARGB32, false);
        photo.SetPixels32(Enumerable.Repeat(new Color32(0, 0, 0, 255), 8).ToArray());
        // The login with publish permission comes before the upload, which is then expected to
        // finish without an error.
        FB.LogInWithPublishPermissions(new[] { "publish_actions" }, r => { });
        IGraphResult result = null;

        // result is read straight after this call, so the callback must already have run.
        GameManager.UploadPhoto(photo, r => result = r);

        Assert.Null(result.Error);
        Texture2D posted = new Texture2D(2, 2, TextureFormat.ARGB32, false);
        posted.LoadImage(File.ReadAllBytes(Directory.GetFiles(Path.Combine(DataFolder, "Facebook")).Single()));
        Color32[] pixels = posted.GetPixels32();
        // Row 0 is the bottom row. The mark sits over its last two pixels: half-white over black
        // gives grey 128 with alpha 191, and opaque red replaces the black. Pixel 1 and the
        // top-right pixel 7 stay black.
        Assert.Equal(new Color32(128, 128, 128, 191), pixels[2]);
        Assert.Equal(new Color32(255, 0, 0, 255), pixels[3]);
        Assert.Equal(new Color32(0, 0, 0, 255), pixels[1]);
        Assert.Equal(new Color32(0, 0, 0, 255), pixels[7]);
    }

    [Fact]
    public void RootEmptiesTheStackAndANeverShownViewIgnoresClose()
    {
        UIWindowView first = EngineJobTests.Window("First"), root = EngineJobTests.Window("Root"), modal = EngineJobTests.Window("Modal");

        first.ShowView(ViewTransitionType.Root);
        // Closing a view that was never shown leaves it Hidden.
        modal.CloseView();
        Assert.Equal(ViewState.Hidden, modal.State);
        // A second Root replaces the first, which is deactivated. The modal opened over it ends
        // Closed once closed.
        root.ShowView(ViewTransitionType.Root);
        modal.ShowView(ViewTransitionType.Modal);
        modal.CloseView();

        Assert.False(first.gameObject.activeSelf);
        Assert.True(root.isTopView);
        Assert.True(root.gameObject.activeSelf);
        Assert.Equal(ViewState.Closed, modal.State);
    }

    [Fact]
    public void RootOverAPushedViewClosesEveryStackedView()
    {
        UIWindowView first = EngineJobTests.Window("First"), pushed = EngineJobTests.Window("Pushed"), over = EngineJobTests.Window("Over"), root = EngineJobTests.Window("Root");
        // Over is shown and closed once beforehand, so the later push reuses a view that has
        // already been closed.
        over.ShowView(ViewTransitionType.Push);
        over.CloseView();
        Wait(0.2f);

        first.ShowView(ViewTransitionType.Root);
        pushed.ShowView(ViewTransitionType.Push);
        over.ShowView(ViewTransitionType.Push);
        Wait(0.2f);
        // Each push closes the view below it, and only the top one is Idle.
        Assert.Equal(new[] { ViewState.Closed, ViewState.Closed, ViewState.Idle }, new[] { first, pushed, over }.Select(v => v.State));

        over.CloseView();
        Wait(0.2f);
        // Closing the top view makes the one beneath Idle again.
        Assert.Equal(new[] { ViewState.Closed, ViewState.Idle, ViewState.Closed }, new[] { first, pushed, over }.Select(v => v.State));

        // Root shown over a pushed view closes every stacked view and leaves root Idle on top.
        root.ShowView(ViewTransitionType.Root);
        Wait(0.2f);

        Assert.Equal(new[] { ViewState.Closed, ViewState.Closed, ViewState.Closed, ViewState.Idle }, new[] { first, pushed, over, root }.Select(v => v.State));
        Assert.True(root.isTopView);
    }

    [Fact]
    public void NotificationsReportTheOptionClosingOnlyOnClick()
    {
        Sender sender = new GameObject("Sender").AddComponent<Sender>();
        GameObject go = new GameObject("Question");
        go.SetActive(false);
        UINotificationView question = go.AddComponent<UINotificationView>();

        question.ShowNotification(sender);
        Wait(0.6f);
        // Reporting an option reaches the sender while the view is still Idle. Clicking one
        // reaches it in Closing, and the view is then deactivated.
        question.OnOptionReport(2);
        question.OnOptionClick(1);
        Wait(0.6f);

        Assert.Equal(new[] { "2 Idle", "1 Closing" }, sender.Reports);
        Assert.False(go.activeSelf);
    }

    [Fact]
    public void AlertsCloseThemselvesASecondAfterTheyShow()
    {
        GameObject go = new GameObject("Alert");
        go.SetActive(false);
        UIAlertNotificationView alert = go.AddComponent<UIAlertNotificationView>();

        alert.ShowNotification(null);
        // The alert is still up at 1.4 s, and by 2.4 s it has closed and deactivated itself.
        Wait(1.4f);
        Assert.True(go.activeSelf);
        Wait(1f);

        Assert.False(go.activeSelf);
        Assert.Equal(ViewState.Closed, alert.State);
    }

    [Fact]
    public void LoaderGoesBackSkippingTheSceneOnScreenAndRaisesLoadCompleteOnce()
    {
        foreach (string scene in new[] { "A", "B" })
        {
            // Each scene, when loaded, creates one object named after it.
            Engine.AddScene(scene, () => new GameObject("In" + scene));
        }
        Loader loader = StartManagers().GetComponent<Loader>();
        SceneManager.LoadSceneAsync("A");
        Engine.Step();
        int completed = 0;
        loader.LoadComplete += () => completed++;

        Loader.LoadLevel("B");
        Wait(1f);
        // Asking for B again while B is shown leaves the LoadComplete count at one.
        Loader.LoadLevel("B");
        Wait(1f);
        Assert.Equal(1, completed);
        // GoBack returns to A, and Reload keeps A on screen.
        Loader.GoBack();
        Wait(1f);
        Assert.Equal("A", SceneManager.GetActiveScene().name);
        Loader.Reload();
        Wait(1f);
        Assert.Equal("A", SceneManager.GetActiveScene().name);
        Loader.LoadLevel("B");
        Wait(1f);
        // PopRoot also lands on A, and the loader's fade group ends fully transparent.
        Loader.PopRoot();
        Wait(1f);

        Assert.Equal("A", SceneManager.GetActiveScene().name);
        Assert.Equal(0f, loader.Group.alpha);
    }

    [Fact]
    public void StateBeginFinishesBeforeItsUpdate()
    {
        List<string> log = new List<string>();
        StatesManager states = new GameObject("States").AddComponent<StatesManager>();
        states.AddState("Slow", () => SlowBegin(log), () => log.Add("update"), null);

        states.State = "Slow";
        Wait(0.3f);

        // The update logs only after the slow begin has waited 0.1 s and logged begun.
        Assert.Equal(new[] { "begin", "begun", "update" }, log.Distinct());
    }

    [Fact]
    public void TheLastQueuedStateRunsNextAndUnknownNamesAreIgnored()
    {
        List<string> log = new List<string>();
        StatesManager states = new GameObject("States").AddComponent<StatesManager>();
        foreach (string name in new[] { "A", "B", "C" })
        {
            states.AddState(name, () => EngineJobTests.Note(log, name), null, null);
        }

        // Set in one frame, A begins and then only the last known name, C, runs. B is passed over
        // and Unknown is ignored.
        states.State = "A";
        states.State = "B";
        states.State = "C";
        states.State = "Unknown";
        Wait(0.3f);

        Assert.Equal(new[] { "A", "C" }, log);
        Assert.Equal("C", states.State);
    }

    [Fact]
    public void ExitStateIdlesUntilAStateIsSet()
    {
        List<string> log = new List<string>();
        StatesManager states = new GameObject("States").AddComponent<StatesManager>();
        states.AddState("A", () => EngineJobTests.Note(log, "begin"), () => log.Add("update"), null);
        states.State = "A";
        Wait(0.2f);

        // While in Empty, the state stops updating, so the log count holds steady.
        states.ExitState();
        Wait(0.2f);
        int updates = log.Count;
        Wait(0.2f);

        Assert.Equal("Empty", states.State);
        Assert.Equal(updates, log.Count);
        // Setting A again reruns its begin, which makes two begin entries.
        states.State = "A";
        Wait(0.2f);
        Assert.Equal("A", states.State);
        Assert.True(log.Count > updates);
        Assert.Equal(2, log.Count(e => e == "begin"));
    }

    [Fact]
    public void ClipsAreCachedByNameUntilClearedAndMissingOnesAreNot()
    {
        CacheProbe audio = new GameObject("Audio").AddComponent<CacheProbe>();
        // The sounds source is assigned by hand before any clip is played.
        audio.SoundsSource = audio.gameObject.AddComponent<AudioSource>();

        audio.PlayUISound("UISound");
        audio.PlayUISound("UISound");
        audio.PlayUISound("Missing");

        // Only the found clip is cached, once, while it plays twice. The missing one prints a
        // warning and is not cached.
        Assert.Equal(new[] { "UISound" }, audio.Sounds.Keys.Cast<string>());
        Assert.Equal(2, Output.ToString().Split("plays UISound").Length - 1);
        Assert.Contains("[warning] Audio clip is null", Output.ToString());
        audio.ClearSoundsCache();
        // The cache is checked after a short wait, not straight after clearing.
        Wait(0.1f);
        Assert.Empty(audio.Sounds);
    }

    [Fact]
    public void MuteIsSavedAndReadByTheNextAudioManager()
    {
        AudioManager audio = StartManagers().GetComponent<AudioManager>();
        audio.MuteMusic(true);
        audio.MuteSound(true);
        GameManager.SaveData();
        // Overwriting MusicVolume and then loading proves the 0 comes from the saved data.
        GameManager.SetGlobalVar("MusicVolume", 1f);
        GameManager.LoadData();

        AudioManager next = new GameObject("Next").AddComponent<AudioManager>();

        // A new AudioManager reads both saved mutes as volume 0.
        Assert.Equal(0f, next.MusicVolume);
        Assert.Equal(0f, next.SoundVolume);
        audio.MuteMusic(false);
        // Unmuting writes volume 1 back into the saved values.
        Assert.Equal(1f, GameManager.GetGlobalVar<float>("MusicVolume"));
    }

    [Fact]
    public void LoopingVideoRestartsAndAMissingFileNeverPlays()
    {
        StartManagers();
        UIPlayVideo loop = EngineJobTests.Video("Loop", true);
        UIPlayVideo missing = EngineJobTests.Video("Missing", false);
        File.Delete(Path.Combine(DataFolder, "Videos", "Missing.mp4"));
        int ends = 0;
        loop.VideoEnd.AddListener(() => ends++);

        loop.ShowView();
        missing.ShowView();
        Wait(7f);

        Assert.Equal(0, ends);
        // Over 7 s the looping clip plays three times and never raises VideoEnd. The deleted file
        // prints a load failure and never plays.
        Assert.Equal(3, Output.ToString().Split("[video] Loop.mp4 plays").Length - 1);
        Assert.Contains("Could not load video", Output.ToString());
        Assert.DoesNotContain("Missing.mp4 plays", Output.ToString());
        loop.CloseView();
        Wait(0.5f);
        // Once the loop is closed, pausing and resuming the app does not play it again.
        Engine.Broadcast("OnApplicationPause", true);
        Engine.Broadcast("OnApplicationPause", false);
        Assert.Equal(3, Output.ToString().Split("[video] Loop.mp4 plays").Length - 1);
    }

    [Fact]
    public void ButtonSoundPlaysItsOwnClipAndNothingWhenNotInteractable()
    {
        StartManagers();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        GameObject off = new GameObject("Off", typeof(Button), typeof(UIButtonSound));
        GameObject own = new GameObject("Own", typeof(Toggle), typeof(UIButtonSound));
        off.GetComponent<Button>().interactable = false;
        own.GetComponent<UIButtonSound>().Clip = Resources.Load<AudioClip>("Audio/SFX/Success");
        Engine.Step();

        Engine.Tap(off);
        Engine.Tap(own);

        // The disabled Button plays nothing. The Toggle plays its own Success clip instead of the
        // default UISound.
        Assert.DoesNotContain("UISound", Output.ToString());
        Assert.Contains("Sounds plays Success", Output.ToString());
    }

    [Fact]
    public void GhostTargetSwitchesItsModelOnWhenFoundAndOffWhenLost()
    {
        StartManagers();
        TrackableBehaviour target = new GameObject("Target").AddComponent<TrackableBehaviour>();
        AnimationTrackeableEventHandler handler = target.gameObject.AddComponent<AnimationTrackeableEventHandler>();
        // With one animation and the sound name Slimer0, the only clip the handler plays is
        // Anim01.
        handler.AnimationCount = 1;
        handler.SoundName = "Slimer0";
        GameObject model = new GameObject("Model", typeof(Renderer), typeof(Collider), typeof(Animation));
        model.transform.SetParent(target.transform);
        model.GetComponent<Animation>().AddClip("Anim01", 1f);
        model.GetComponent<Renderer>().enabled = false;
        Engine.Step();

        // EXTENDED_TRACKED already counts as found and turns the renderer and collider on.
        target.ChangeStatus(TrackableBehaviour.Status.EXTENDED_TRACKED);
        Assert.True(model.GetComponent<Renderer>().enabled && model.GetComponent<Collider>().enabled);
        target.ChangeStatus(TrackableBehaviour.Status.TRACKED);
        // A TRACKED status while already found does not start the animation a second time.
        Assert.Equal(1, Output.ToString().Split("Model plays Anim01").Length - 1);
        // NOT_FOUND turns the renderer and collider off and stops the animation.
        target.ChangeStatus(TrackableBehaviour.Status.NOT_FOUND);

        Assert.False(model.GetComponent<Renderer>().enabled || model.GetComponent<Collider>().enabled);
        Assert.Contains("Model stops Anim01", Output.ToString());
    }

    [Fact]
    public void VortexLostHidesEverythingAndCancelsTheGhosts()
    {
        StartManagers();
        Directory.CreateDirectory(Path.Combine(DataFolder, "Videos"));
        // An empty Vortex.mp4 is written so the Visor's video has a file to play.
        File.WriteAllBytes(Path.Combine(DataFolder, "Videos", "Vortex.mp4"), new byte[0]);
        Engine.AddScene("Visor", Scenes.Visor);
        SceneManager.LoadSceneAsync("Visor");
        Wait(0.2f);
        TrackableBehaviour vortex = UnityEngine.Object.FindObjectsOfType(typeof(TrackableBehaviour)).Cast<TrackableBehaviour>().Single(t => t.TrackableName == "Vortex");

        vortex.ChangeStatus(TrackableBehaviour.Status.DETECTED);
        Assert.Contains("[video] Vortex.mp4 plays", Output.ToString());
        Wait(1f);
        // The target is lost at 1 s, before the first ghost is due at 2 s.
        vortex.ChangeStatus(TrackableBehaviour.Status.NOT_FOUND);
        Assert.Contains("[video] Vortex.mp4 stopped", Output.ToString());
        Wait(3f);

        // Three seconds later every renderer under the target is off, and the ghost sound never
        // plays, so losing the target cancels the pending ghosts.
        Assert.All(vortex.GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
        Assert.DoesNotContain("Marshmallow03", Output.ToString());
    }

    /// <summary>
    /// Begin that logs, waits 0.1 s of game time, then logs again, to show the update waits for it.
    /// </summary>
    private static IEnumerator SlowBegin(List<string> log)
    {
        log.Add("begin");
        yield return new WaitForSeconds(0.1f);
        log.Add("begun");
    }

    /// <summary>
    /// A view that records each notification result as the option and the sender's state at that
    /// moment.
    /// </summary>
    private class Sender : UIView
    {
        public readonly List<string> Reports = new List<string>();

        public override void OnNotificationResult(UINotificationView sender, int option)
        {
            Reports.Add(option + " " + sender.State);
        }
    }

    /// <summary>
    /// Subclass that exposes the inherited SoundsCache so the test can read the cached clip names.
    /// </summary>
    private class CacheProbe : AudioManager
    {
        public Hashtable Sounds
        {
            get { return SoundsCache; }
        }
    }
}

public class GalleryRuleTests
{
    [Fact]
    public void DeletesMoveToANeighbourAndKeepPrevAndNextInStep()
    {
        string data = HostRun.NewDataFolder();
        // Three photos are saved; Next moves to the second before each delete.
        HostRun.SavePhotos(data, 3);

        string[] screens = HostRun.Screens(HostRun.Run(data, HostRun.ToGallery, new[] { "tap Next", "tap Delete", "tap Yes", "wait 0.6", "screen",
            "tap Delete", "tap Yes", "wait 0.6", "screen", "tap Delete", "tap Yes", "wait 0.6", "screen" }));

        // Deleting the middle photo moves to its neighbour, now the last of two, so only Prev is
        // enabled.
        Assert.Contains("Prev: button\n", screens[0]);
        Assert.Contains("Next: button, not interactable", screens[0]);
        // With one photo left, both Prev and Next are disabled.
        Assert.Contains("Prev: button, not interactable", screens[1]);
        Assert.Contains("Next: button, not interactable", screens[1]);
        // Deleting the last photo removes the caption and the buttons and empties the Photos
        // folder.
        Assert.DoesNotContain("PhotoText", screens[2]);
        Assert.DoesNotContain("Prev", screens[2]);
        Assert.Empty(Directory.GetFiles(Path.Combine(data, "Photos")));
    }
}
