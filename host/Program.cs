// The start: plays the engine's part. It holds the scenes and the "GameManager" prefab as code,
// loads the first scene and turns typed lines into what a phone would give.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vuforia;

public static class Program
{
    public static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        string content = Path.Combine(AppContext.BaseDirectory, "AppData");
        foreach (string file in Directory.GetFiles(content, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(Application.persistentDataPath, Path.GetRelativePath(content, file));
            if (!File.Exists(target))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        Engine.AddPrefab("GameManager", Scenes.GameManager);
        Engine.AddScene("Splash", Scenes.Splash);
        Engine.AddScene("Login", Scenes.Login);
        Engine.AddScene("Gallery", Scenes.Gallery);
        Engine.AddScene("Visor", Scenes.Visor);
        SceneManager.LoadSceneAsync("Splash");
        Engine.Step();

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine("> " + line);
            string[] words = line.Trim().Split(' ', 2);
            string argument = words.Length > 1 ? words[1].Trim() : "";
            int frames = 1;
            switch (words[0])
            {
                case "tap":
                    GameObject target = Find(argument);
                    if (target == null || !Engine.Tap(target))
                    {
                        Console.WriteLine("(the tap on " + argument + " reaches nothing)");
                    }
                    break;
                case "back":
                    Engine.PressBack();
                    break;
                case "seen":
                case "lost":
                    TrackableBehaviour trackable = Object.FindObjectsOfType(typeof(TrackableBehaviour)).Cast<TrackableBehaviour>()
                        .FirstOrDefault(t => t.TrackableName == argument);
                    if (trackable == null || !ObjectTracker.ActiveTargets.Contains(argument))
                    {
                        Console.WriteLine("(the camera has no target named " + argument + ")");
                        break;
                    }
                    trackable.ChangeStatus(words[0] == "seen" ? TrackableBehaviour.Status.TRACKED : TrackableBehaviour.Status.NOT_FOUND);
                    break;
                case "wait":
                    frames = (int)Math.Ceiling(float.Parse(argument, System.Globalization.CultureInfo.InvariantCulture) / Engine.FrameTime - 0.001f);
                    break;
                case "pause":
                case "resume":
                    Engine.Broadcast("OnApplicationPause", words[0] == "pause");
                    break;
                case "screen":
                    PrintScreen();
                    frames = 0;
                    break;
                default:
                    Console.WriteLine("(commands: tap NAME, back, seen NAME, lost NAME, wait SECONDS, pause, resume, screen, quit)");
                    frames = 0;
                    break;
            }
            for (int i = 0; i < frames; i++)
            {
                Engine.Step();
            }
        }
        Engine.Quit();
    }

    private static GameObject Find(string name)
    {
        return Object.FindObjectsOfType(typeof(Transform)).Select(t => ((Transform)t).gameObject).FirstOrDefault(go => go.name == name);
    }

    private static string Format(float value)
    {
        return value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }

    private static void PrintScreen()
    {
        Console.WriteLine("[screen] " + SceneManager.GetActiveScene().name);
        foreach (Transform t in Object.FindObjectsOfType(typeof(Transform)))
        {
            GameObject go = t.gameObject;
            List<string> shown = new List<string>();
            Text text = go.GetComponent<Text>();
            Toggle toggle = go.GetComponent<Toggle>();
            Button button = go.GetComponent<Button>();
            Image image = go.GetComponent<Image>();
            RawImage raw = go.GetComponent<RawImage>();
            Renderer renderer = go.GetComponent<Renderer>();
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            if (text != null)
            {
                shown.Add("text \"" + text.text.Replace("\n", " | ") + "\"");
            }
            if (toggle != null)
            {
                shown.Add("toggle " + (toggle.isOn ? "on" : "off") + (toggle.interactable ? "" : ", not interactable"));
            }
            if (button != null)
            {
                shown.Add("button" + (button.interactable ? "" : ", not interactable"));
            }
            if (image != null)
            {
                shown.Add("image" + (image.color.a < 1f ? " alpha " + Format(image.color.a) : ""));
            }
            if (raw != null && raw.texture != null)
            {
                shown.Add("picture " + raw.texture.width + "x" + raw.texture.height);
            }
            if (renderer != null && renderer.enabled)
            {
                shown.Add("model shown");
            }
            if (group != null && group.alpha < 1f)
            {
                shown.Add("alpha " + Format(group.alpha));
            }
            if (shown.Count > 0)
            {
                Console.WriteLine("  " + go.name + ": " + string.Join(", ", shown));
            }
        }
    }
}

// The scenes and the prefab, built as code: just the objects and links that the scripts look up.
public static class Scenes
{
    private const float GhostClipLength = 2f;

    public static GameObject GameManager()
    {
        GameObject root = new GameObject("GameManager");
        GameManager manager = root.AddComponent<GameManager>();
        AudioManager audio = root.AddComponent<AudioManager>();
        Loader loader = root.AddComponent<Loader>();
        audio.MusicSource = Make("Music", root).AddComponent<AudioSource>();
        audio.AmbientSource = Make("Ambient", root).AddComponent<AudioSource>();
        audio.SoundsSource = Make("Sounds", root).AddComponent<AudioSource>();
        loader.Group = Make("Fade", root).AddComponent<CanvasGroup>();
        loader.Group.alpha = 0f;
        loader.Group.blocksRaycasts = false;

        Texture2D waterMark = new Texture2D(64, 32, TextureFormat.ARGB32, false);
        waterMark.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 64 * 32).ToArray());
        SetField(manager, "m_AudioManager", audio);
        SetField(manager, "m_WaterMark", waterMark);
        return root;
    }

    public static void Splash()
    {
        Common();
        UISplashView splash = View<UISplashView>("SplashView", true);
        splash.CompanyLogo = Make("CompanyLogo", splash.gameObject).AddComponent<Image>();
        splash.CompanyLogo.color = new Color(1f, 1f, 1f, 0f);
    }

    public static void Login()
    {
        Common();
        UIHomeView home = View<UIHomeView>("HomeView", true);
        home.IntroTransition = Video("IntroVideo", home, "Intro", false);
        home.SlimerTransition = Video("SlimerVideo", home, "Slimer", false);
        home.DragonTransition = Video("DragonVideo", home, "Dragon", false);
        home.SmokeLoop = Video("SmokeVideo", home, "Smoke", true);
        home.IntroTransition.VideoEnd.AddListener(home.OnIntroTransitionEnds);
        home.SlimerTransition.VideoEnd.AddListener(() => home.OnSceneLoad("Visor"));
        home.DragonTransition.VideoEnd.AddListener(() => home.OnSceneLoad("Gallery"));

        GameObject buttons = Make("Buttons", home.gameObject);
        home.ButtonsGroup = buttons.AddComponent<CanvasGroup>();
        home.ButtonsGroup.alpha = 0f;
        home.ButtonsGroup.blocksRaycasts = false;
        MakeButton("Start", buttons, home.OnStartClick);
        MakeButton("Gallery", buttons, home.OnGalleryClick);
        MakeButton("Settings", buttons, home.OnSettingsClick);

        home.FadeView = View<UIFadeView>("FadeView", false);
        home.SettingsView = Settings();
    }

    public static void Gallery()
    {
        Common();
        UIGalleryView gallery = View<UIGalleryView>("GalleryView", true);
        gallery.SmokeLoop = Video("SmokeVideo", gallery, "Smoke", true);
        gallery.PhotoLayout = Make("PhotoLayout", gallery.gameObject);
        gallery.PhotoText = Make("PhotoText", gallery.PhotoLayout).AddComponent<Text>();
        gallery.PhotoImage = MakeButton("Photo", gallery.PhotoLayout, gallery.OnFullScrenPhoto).gameObject.AddComponent<RawImage>();
        gallery.PrevButton = MakeButton("Prev", gallery.PhotoLayout, gallery.OnPrevPhoto);
        gallery.NextButton = MakeButton("Next", gallery.PhotoLayout, gallery.OnNextPhoto);
        MakeButton("Delete", gallery.PhotoLayout, gallery.OnDeletePhoto);
        MakeButton("Share", gallery.PhotoLayout, gallery.OnFbSharePhotoClick);
        MakeButton("Back", gallery.gameObject, gallery.OnBackClick);
        MakeButton("Settings", gallery.gameObject, gallery.OnSettingsClick);

        gallery.FullScreenPhotoView = View<UIFullScreenPhotoView>("FullScreenView", false);
        gallery.FullScreenPhotoView.PhotoImage = Make("FullScreenPhoto", gallery.FullScreenPhotoView.gameObject).AddComponent<RawImage>();
        MakeButton("FullScreenClose", gallery.FullScreenPhotoView.gameObject, gallery.FullScreenPhotoView.OnCloseClick);
        UINotificationView question = gallery.DeletePhotoView = View<UINotificationView>("DeleteQuestion", false);
        MakeButton("Yes", question.gameObject, () => question.OnOptionClick(1));
        MakeButton("No", question.gameObject, () => question.OnOptionClick(0));
        gallery.FbAsyncNotificationView = View<UINotificationView>("PostingNotice", false);
        gallery.FbPostNotificationView = View<UIAlertNotificationView>("PostedAlert", false);
        gallery.FbPostErrorNotificationView = View<UIAlertNotificationView>("PostErrorAlert", false);
        gallery.DeletePhotoNotificationView = View<UIAlertNotificationView>("DeletedAlert", false);
        gallery.SettingsView = Settings();
    }

    public static void Visor()
    {
        Common();
        UIVisorView visor = View<UIVisorView>("VisorView", true);
        visor.VisorVideo = Video("VisorVideo", visor, "Visor", false);
        visor.CameraVideo = Video("CameraVideo", visor, "Camera", false);
        MakeButton("Photo", visor.gameObject, visor.OnPhotoClick);
        MakeButton("Back", visor.gameObject, visor.OnBackClick);

        UIInstructionsView next = null;
        for (int page = 2; page >= 1; page--)
        {
            UIInstructionsView instructions = View<UIInstructionsView>("Instructions" + page, false);
            instructions.NextInstructionView = next;
            MakeButton("Next" + page, instructions.gameObject, instructions.OnNextClick);
            MakeButton("Close" + page, instructions.gameObject, instructions.OnCloseClick);
            next = instructions;
        }
        visor.InstructionsView = next;

        UIPhotoResultView result = visor.PhotoResultView = View<UIPhotoResultView>("PhotoResultView", false);
        result.VisorView = visor;
        result.PhotoImage = Make("ResultPhoto", result.gameObject).AddComponent<RawImage>();
        MakeButton("Save", result.gameObject, result.OnSaveClick);
        MakeButton("Share", result.gameObject, result.OnShareClick);
        MakeButton("Gallery", result.gameObject, result.OnGaleryClick);
        MakeButton("ResultClose", result.gameObject, result.OnCloseClick);
        result.FbAsyncNotificationView = View<UINotificationView>("PostingNotice", false);
        result.SavedPhotoNotificationView = View<UIAlertNotificationView>("SavedAlert", false);
        result.FbPostNotificationView = View<UIAlertNotificationView>("PostedAlert", false);
        result.FbPostErrorNotificationView = View<UIAlertNotificationView>("PostErrorAlert", false);

        visor.ScreenShotCamera = Make("ScreenShotCamera", null).AddComponent<Camera>();
        visor.Finder = Make("GhostFinder", null).AddComponent<GhostFinder>();
        visor.Finder.GhostTrackers = new[] { Ghost("Slimer"), Ghost("Marshmallow") };

        GameObject vortex = Make("Vortex", null);
        vortex.AddComponent<TrackableBehaviour>().TrackableName = "Vortex";
        VortexTrackableEventHandler handler = vortex.AddComponent<VortexTrackableEventHandler>();
        handler.VortexDuration = 2f;
        GameObject model = Make("VortexModel", vortex);
        handler.VortexRenderer = new[] { model.AddComponent<Renderer>() };
        handler.VortexAnimation = new[] { model.AddComponent<Animation>() };
        handler.VortexAnimation[0].AddClip("VortexAnim", 1f);
        handler.GhostAnimation = new Animation[4];
        for (int i = 0; i < 4; i++)
        {
            GameObject ghost = Make("VortexGhost" + (i + 1), vortex);
            ghost.AddComponent<Renderer>();
            handler.GhostAnimation[i] = ghost.AddComponent<Animation>();
            handler.GhostAnimation[i].AddClip("Anim01", GhostClipLength);
            handler.GhostAnimation[i].AddClip("Anim03", GhostClipLength);
        }
        GameObject video = Make("VortexVideo", vortex);
        video.AddComponent<Renderer>();
        video.AddComponent<VideoPlaybackBehaviour>().VideoPath = "Videos/Vortex.mp4";
    }

    private static TrackableBehaviour Ghost(string name)
    {
        GameObject target = Make(name, null);
        TrackableBehaviour trackable = target.AddComponent<TrackableBehaviour>();
        trackable.TrackableName = name;
        AnimationTrackeableEventHandler handler = target.AddComponent<AnimationTrackeableEventHandler>();
        handler.AnimationCount = 3;
        handler.SoundName = name + "0";
        GameObject model = Make(name + "Ghost", target);
        model.AddComponent<Renderer>().enabled = false;
        model.AddComponent<Collider>().enabled = false;
        Animation animation = model.AddComponent<Animation>();
        for (int i = 1; i <= handler.AnimationCount; i++)
        {
            animation.AddClip("Anim0" + i, GhostClipLength);
        }
        return trackable;
    }

    private static UISettingsView Settings()
    {
        UISettingsView settings = View<UISettingsView>("SettingsView", false);
        settings.MusicToggle = MakeToggle("MusicToggle", settings.gameObject, settings.OnMusicSelect);
        settings.MusicToggleLabel = Make("MusicLabel", settings.MusicToggle.gameObject).AddComponent<Text>();
        settings.SoundToggle = MakeToggle("SoundToggle", settings.gameObject, settings.OnSoundSelect);
        settings.SoundToggleLabel = Make("SoundLabel", settings.SoundToggle.gameObject).AddComponent<Text>();
        Button facebook = MakeButton("Facebook", settings.gameObject, settings.OnFacebookClick);
        settings.FbButtonText = Make("FacebookLabel", facebook.gameObject).AddComponent<Text>();
        MakeButton("Credits", settings.gameObject, settings.OnCreditsClick);
        MakeButton("Privacy", settings.gameObject, settings.OnPrivacyClick);
        MakeButton("SettingsClose", settings.gameObject, settings.OnCloseClick);
        settings.PrivacyUrl = "https://example.com/privacy";

        settings.CreditsView = View<UICreditsView>("CreditsView", false);
        MakeButton("CreditsClose", settings.CreditsView.gameObject, settings.CreditsView.OnCloseClick);
        return settings;
    }

    private static void Common()
    {
        Make("ManagersInitializator", null).AddComponent<ManagersInitializator>();
        Make("EventSystem", null).AddComponent<EventSystem>();
    }

    private static GameObject Make(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent != null ? parent.transform : null);
        return go;
    }

    private static T View<T>(string name, bool active) where T : UIView
    {
        GameObject go = Make(name, null);
        go.AddComponent<Image>();
        T view = go.AddComponent<T>();
        go.SetActive(active);
        return view;
    }

    private static UIPlayVideo Video(string name, UIView parent, string file, bool loop)
    {
        GameObject go = Make(name, parent.gameObject);
        go.AddComponent<RawImage>();
        UIPlayVideo video = go.AddComponent<UIPlayVideo>();
        video.VideoPath = "Videos/" + file + ".mp4";
        video.Loop = loop;
        video.VideoEnd = new UIPlayVideo.VideoEndEvent();
        video.GetComponent<CanvasGroup>().alpha = 0f;
        video.GetComponent<CanvasGroup>().blocksRaycasts = false;
        return video;
    }

    private static Button MakeButton(string name, GameObject parent, UnityAction onClick)
    {
        GameObject go = Make(name, parent);
        Button button = go.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        go.AddComponent<UIButtonSound>();
        return button;
    }

    private static Toggle MakeToggle(string name, GameObject parent, UnityAction<bool> onValueChanged)
    {
        GameObject go = Make(name, parent);
        Toggle toggle = go.AddComponent<Toggle>();
        toggle.onValueChanged.AddListener(onValueChanged);
        go.AddComponent<UIButtonSound>();
        return toggle;
    }

    private static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
