/*
 * Runs the built host with typed commands (tap, wait, back, seen, lost, screen) through
 * HostRun.Run and asserts on the printed log. Screens splits that log into one text dump per
 * screen command. After returns the log following a given command, so each test checks both the
 * event lines and the screen snapshots. ToGallery and ToVisor bring the host to that scene before
 * the listed commands, as the first screens show. Tests that call Run twice over the same data
 * folder check what carries over between runs.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static HostRun;

// Jobs 1 to 10, each through the built host, typed lines in and printed lines out.
public class HostJobTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own data folder.
    /// </summary>
    private readonly string m_Data = NewDataFolder();

    [Fact]
    public void StartUpCreatesTheManagersOnceAndRestoresTheSavedValues()
    {
        // The first run mutes music through the settings toggle. The second run over the same
        // folder checks what was restored.
        Run(m_Data, ToHome, new[] { "tap Settings", "tap MusicToggle" });
        string output = Run(m_Data, ToGallery, new[] { "back", "wait 4.5", "tap Settings", "screen" });

        // One Load Data line across the whole second run, including a scene change, shows the
        // start-up work happened once.
        Assert.Single(Regex.Matches(output, "^Load Data", RegexOptions.Multiline));
        Assert.Contains("[audio] Music plays GeneralMusic at volume 0", output);
        Assert.Contains("MusicToggle: toggle off", Screens(output)[0]);
    }

    [Fact]
    public void SplashFadesTheLogoInAndOutThenLoadsTheHome()
    {
        // Snapshots are taken at 0.2, 0.8, 1.3 and 2.3 s. At 0.2 s the logo is partly transparent,
        // at 0.8 s it is printed without an alpha, at 1.3 s it is fading again, and by 2.3 s Login
        // shows.
        string[] screens = Screens(Run(m_Data, new[] { "wait 0.2", "screen", "wait 0.6", "screen", "wait 0.5", "screen", "wait 1", "screen" }));

        Assert.Matches("^Splash\n(.|\n)*CompanyLogo: image alpha 0\\.", screens[0]);
        Assert.Contains("CompanyLogo: image\n", screens[1]);
        Assert.Matches("CompanyLogo: image alpha 0\\.", screens[2]);
        Assert.StartsWith("Login", screens[3]);
    }

    [Fact]
    public void NavigationFadesOutLoadsTheSceneAndGoesBack()
    {
        // Going back starts a fade: 0.1 s later the Fade overlay has a partial alpha, and 1 s
        // after that Login shows with no partial fade left.
        string[] screens = Screens(Run(m_Data, ToGallery, new[] { "screen", "back", "wait 0.1", "screen", "wait 1", "screen" }));

        Assert.StartsWith("Gallery", screens[0]);
        Assert.Matches("Fade: alpha 0\\.[1-9]", screens[1]);
        Assert.StartsWith("Login", screens[2]);
        Assert.DoesNotContain("Fade: alpha 0.", screens[2]);
    }

    [Fact]
    public void HomePlaysTheIntroThenTheButtonsTakeTapsAndStartLoadsTheVisor()
    {
        // Start is tapped at 3 s while the intro plays and the buttons sit at alpha 0, so that tap
        // reaches nothing. By 6 s the intro has ended and the buttons are shown. A second tap then
        // puts up a FadeView at 7.9 s and the Visor by 9.9 s.
        string output = Run(m_Data, new[] { "wait 3", "tap Start", "screen", "wait 3", "screen", "tap Start", "wait 1.9", "screen", "wait 2", "screen" });
        string[] screens = Screens(output);

        Assert.Contains("(the tap on Start reaches nothing)", output);
        Assert.Contains("Buttons: alpha 0", screens[0]);
        Assert.Contains("[video] Intro.mp4 reached its end", output);
        Assert.Contains("[video] Smoke.mp4 plays", output);
        Assert.DoesNotContain("Buttons: alpha", screens[1]);
        Assert.Contains("[video] Slimer.mp4 plays", output);
        Assert.Contains("FadeView: image", screens[2]);
        Assert.StartsWith("Visor", screens[3]);
        // The general music and the Facebook set-up each appear once across the whole run.
        Assert.Single(Regex.Matches(output, "Music plays GeneralMusic"));
        Assert.Single(Regex.Matches(output, "\\[facebook\\] initialized"));
    }

    [Fact]
    public void SettingsMuteConnectDisconnectAndShowCredits()
    {
        // Muting switches both labels to their activate texts. The first Facebook tap connects, so
        // its label offers to disconnect, and the second tap disconnects.
        string output = Run(m_Data, ToHome, new[] { "tap Settings", "tap MusicToggle", "tap SoundToggle", "tap Facebook", "screen",
            "tap Facebook", "tap Credits", "screen", "tap CreditsClose", "tap Privacy", "tap SettingsClose", "screen" });
        string[] screens = Screens(output);

        Assert.Contains("[audio] Music muted", output);
        Assert.Contains("[audio] Sounds muted", output);
        Assert.Contains("MusicLabel: text \"ACTIVAR MÚSICA\"", screens[0]);
        Assert.Contains("SoundLabel: text \"ACTIVAR SONIDOS FX\"", screens[0]);
        Assert.Contains("FacebookLabel: text \"DESCONECTAR FACEBOOK\"", screens[0]);
        Assert.Contains("FacebookLabel: text \"CONECTAR CON FACEBOOK\"", screens[1]);
        Assert.Contains("CreditsView", screens[1]);
        // Privacy is expected to print a [browser] open line for the privacy page.
        Assert.Contains("[browser] opens https://example.com/privacy", output);
        // SettingsClose also takes the credits view down with it.
        Assert.DoesNotContain("SettingsView", screens[2]);
        Assert.DoesNotContain("CreditsView", screens[2]);
    }

    [Fact]
    public void GalleryStepsThroughPhotosOpensDeletesSharesAndGoesBack()
    {
        // Three photos are saved before the run, so the gallery starts on the first of three.
        SavePhotos(m_Data, 3);
        string output = Run(m_Data, ToGallery, new[] { "screen", "tap Next", "tap Next", "screen", "tap Prev", "screen", "tap Photo", "screen",
            "tap FullScreenClose", "tap Delete", "tap Yes", "wait 0.3", "screen", "tap Share", "wait 0.6", "screen", "back", "wait 1", "screen" });
        string[] screens = Screens(output);

        // The caption ends in a date made of three slash-separated numbers.
        Assert.Matches("PhotoText: text \"¡FANTASMA ATRAPADO! \\| \\d+/\\d+/\\d+\"", screens[0]);
        // On the first photo only Prev is disabled. Two Next taps disable Next and enable Prev,
        // and one Prev tap re-enables Next.
        Assert.Contains("Prev: button, not interactable", screens[0]);
        Assert.Contains("Next: button\n", screens[0]);
        Assert.Contains("Next: button, not interactable", screens[1]);
        Assert.Contains("Prev: button\n", screens[1]);
        Assert.Contains("Next: button\n", screens[2]);
        Assert.Contains("FullScreenPhoto: picture 80x40", screens[3]);
        Assert.Contains("DeletedAlert", screens[4]);
        // Confirming the delete with Yes leaves two of the three files.
        Assert.Equal(2, Directory.GetFiles(Path.Combine(m_Data, "Photos")).Length);
        Assert.Contains("PostedAlert", screens[5]);
        Assert.StartsWith("Login", screens[6]);
    }

    [Fact]
    public void VisorShowsInstructionsLoadsTheTargetsOnceAndPhotographsOnlyGhosts()
    {
        // Next1 moves to the second instruction panel and Close2 closes it. A photo with no ghost
        // seen shows no result even after 2.5 s. After seen Slimer, the result is absent at 1.5 s
        // and shown at 2.1 s.
        string output = Run(m_Data, ToVisor, new[] { "screen", "tap Next1", "screen", "tap Close2", "tap Photo", "wait 2.5", "screen",
            "seen Slimer", "tap Photo", "wait 1.5", "screen", "wait 0.6", "screen", "tap ResultClose", "back", "wait 5", "tap Start", "wait 4",
            "screen", "back", "wait 1", "screen" });
        string[] screens = Screens(output);

        Assert.Contains("[audio] Music plays VisorMusic", output);
        Assert.Contains("[video] Visor.mp4 plays", output);
        Assert.Contains("Instructions1", screens[0]);
        Assert.Contains("Instructions2", screens[1]);
        Assert.DoesNotContain("Instructions1", screens[1]);
        Assert.Contains("[video] Camera.mp4 plays", output);
        Assert.DoesNotContain("PhotoResultView", screens[2]);
        Assert.DoesNotContain("PhotoResultView", screens[3]);
        Assert.Contains("ResultPhoto: picture 360x640", screens[4]);
        // The target data set loads once, even though the Visor is entered twice.
        Assert.Single(Regex.Matches(output, "\\[camera\\] loaded data set .*/QCAR/GhostBusters.xml"));
        Assert.StartsWith("Visor", screens[5]);
        Assert.StartsWith("Login", screens[6]);
    }

    [Fact]
    public void PhotoResultSharesWithTheWatermarkSavesClosesAndOpensTheGallery()
    {
        // The share and save happen on one result. ResultClose shuts another, and a third opens
        // the gallery, where the saved photo appears.
        string output = Run(m_Data, ToVisor, new[] { "tap Close1", "seen Slimer", "tap Photo", "wait 2.5", "tap Share", "wait 0.6", "screen",
            "wait 1.5", "tap Save", "wait 0.6", "screen", "wait 1.5", "tap Photo", "wait 2.5", "tap ResultClose", "screen",
            "tap Photo", "wait 2.5", "tap Gallery", "wait 1", "screen" });
        string[] screens = Screens(output);

        Assert.Contains("[audio] Sounds plays Success", output);
        Assert.Contains("[facebook] logged in with public_profile, publish_actions", output);
        Assert.Contains("PostedAlert", screens[0]);
        Assert.Contains("SavedAlert", screens[1]);
        // Save writes exactly one .png into the Photos folder.
        Assert.Single(Directory.GetFiles(Path.Combine(m_Data, "Photos"), "*.png"));
        Assert.DoesNotContain("PhotoResultView", screens[2]);
        Assert.StartsWith("Gallery", screens[3]);
        Assert.Contains("PhotoText", screens[3]);

        // The posted image is decoded, and GetPixels32 starts at the bottom row.
        Texture2D posted = new Texture2D(2, 2, TextureFormat.ARGB32, false);
        posted.LoadImage(File.ReadAllBytes(Directory.GetFiles(Path.Combine(m_Data, "Facebook")).Single()));
        Color32[] pixels = posted.GetPixels32();
        // The bottom-right corner pixel is opaque white from the watermark. The pixel 64 columns
        // to its left and the one 32 rows above it stay transparent black.
        Assert.Equal(new Color32(255, 255, 255, 255), pixels[posted.width - 1]);
        Assert.Equal(new Color32(0, 0, 0, 0), pixels[posted.width - 65]);
        Assert.Equal(new Color32(0, 0, 0, 0), pixels[32 * posted.width + posted.width - 1]);
    }

    [Fact]
    public void GhostTargetShowsAndAnimatesWhileSeen()
    {
        string output = Run(m_Data, ToVisor, new[] { "seen Slimer", "screen", "lost Slimer", "screen" });
        string[] screens = Screens(output);

        // Group 2 is the filler between the two captures, so groups 1 and 3 hold the sound and
        // animation digits, which must match.
        Match clip = Regex.Match(After(output, "seen Slimer"), "Sounds plays Slimer0(\\d)(.|\n)*SlimerGhost plays Anim0(\\d)");
        Assert.True(clip.Success);
        Assert.Equal(clip.Groups[1].Value, clip.Groups[3].Value);
        Assert.Contains("SlimerGhost: model shown", screens[0]);
        // On lost, the sound stops, the same numbered animation stops and the ghost leaves the
        // screen.
        Assert.Contains("[audio] Sounds stops", After(output, "lost Slimer"));
        Assert.Contains("SlimerGhost stops Anim0" + clip.Groups[1].Value, output);
        Assert.DoesNotContain("SlimerGhost", screens[1]);
    }

    [Fact]
    public void VortexTargetPlaysItsVideoThenTheGhostsInTurn()
    {
        // Seen starts the video and the vortex model at speed 0.5 with no ghosts. After 2 s the
        // first ghost comes with Marshmallow03. After 5 s more the second ghost replaces it with
        // Slimer01.
        string output = Run(m_Data, ToVisor, new[] { "seen Vortex", "screen", "wait 2", "screen", "wait 5", "screen", "seen Vortex", "lost Vortex", "screen", "seen Vortex", "wait 2", "screen" });
        string[] screens = Screens(output);

        Assert.Contains("[video] Vortex.mp4 plays", output);
        Assert.Contains("VortexModel plays VortexAnim at speed 0.5", output);
        Assert.Contains("VortexModel: model shown", screens[0]);
        Assert.DoesNotContain("VortexGhost", screens[0]);
        Assert.Contains("Sounds plays Marshmallow03", After(output, "wait 2"));
        Assert.Contains("VortexGhost1: model shown", screens[1]);
        Assert.Contains("Sounds plays Slimer01", After(output, "wait 5"));
        Assert.Contains("VortexGhost2: model shown", screens[2]);
        Assert.DoesNotContain("VortexGhost1", screens[2]);
        // Before the lost line there is only one Vortex play, so a second seen while already
        // tracked does not restart the video.
        Assert.Single(Regex.Matches(output.Remove(output.IndexOf("> lost Vortex")), "Vortex.mp4 plays"));
        Assert.DoesNotContain("Vortex", screens[3]);
        // After lost hides everything, the next seen replays the video from 0 s, and 2 s later the
        // first ghost is back.
        Assert.Contains("[video] Vortex.mp4 plays from 0 s", After(output, "lost Vortex"));
        Assert.Contains("VortexGhost1: model shown", screens[4]);
    }
}
