/*
 * Acts as a hub that survives scene loads. A static accessor finds the single GameManager, exposes
 * its AudioManager and keeps a static table of named global variables. The table is loaded with
 * BinaryFormatter from LocalData.dat in the persistent data folder on Awake, and written back on
 * destroy, quit, pause and clear, so stored values must be serializable. UI views are cached by
 * type until Loader resets the cache on a scene change. Photos are saved as PNG files in a Photos
 * folder, listed, loaded, deleted, and uploaded to the Facebook Graph API with a watermark blended
 * in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Facebook.Unity;

public class GameManager : MonoBehaviour {

    /// <summary>
    /// Set by Awake or found lazily by Instance; it is static so callers reach it without holding a
    /// reference.
    /// </summary>
    protected static GameManager _instance = null;

    [SerializeField]
    private AudioManager m_AudioManager;

    [SerializeField]
    private Texture2D m_WaterMark;

    protected static Hashtable _globalVariables;
    protected static Dictionary<System.Type, UIView> _viewsCache;

    protected static GameManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // Searches only while no instance is set, and yields null if no GameManager
                // exists.
                _instance = GameObject.FindObjectOfType<GameManager>();
            }

            return _instance;
        }
    }

    public static AudioManager Audio
    {
        get
        {
            return Instance.m_AudioManager;
        }
    }

    protected static Hashtable GlobalVariables
    {
        get
        {
            if (_globalVariables == null)
            {
                _globalVariables = new Hashtable();
            }

            return _globalVariables;
        }
        set
        {
            _globalVariables = value;
        }
    }

    protected static Dictionary<System.Type, UIView> ViewsCache
    {
        get
        {
            if (_viewsCache == null)
            {
                _viewsCache = new Dictionary<System.Type, UIView>();
            }

            return _viewsCache;
        }
        set
        {
            _viewsCache = value;
        }
    }

    void Awake() {
        _instance = this;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Keeps the manager and its serialized references alive across scene loads.
        DontDestroyOnLoad(gameObject);
        // When the load succeeds, the saved table replaces the static one and discards any values
        // set before.
        LoadData();
    }

    void OnDestroy() {
        SaveData();
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    void OnApplicationQuit() {
        SaveData();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Pausing writes the table and restores the system sleep setting; resuming only turns the
        // no-sleep setting back on.
        if (pauseStatus)
        {
            SaveData();
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
        else
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
    }

    public static void ResetViewsCache()
    {
        ViewsCache = new Dictionary<System.Type, UIView>();
    }

    /// <summary>
    /// Returns the first view of type T found in the loaded scenes and caches it under that exact
    /// type. A missing view is not cached, so later calls search again.
    /// </summary>
    public static T GetUI<T>() where T : UIView
    {
        if (ViewsCache.ContainsKey(typeof(T))) {
            return ViewsCache[typeof(T)] as T;
        } else
        {
            T view = FindObjectOfType<T>();

            if (view != null)
            {
                ViewsCache.Add(typeof(T), view);
            }

            return view;
        }
    }

    public static void IncrementGlobalVar(string name, int value) {

        if (GlobalVariables.ContainsKey(name)) {
            // Unboxing requires the stored value to be an int, so a float stored under the same
            // name throws InvalidCastException. With "Score" holding 5, adding 3 stores 8.
            GlobalVariables[name] = (int)GlobalVariables[name] + value;
        } else {
            GlobalVariables.Add(name, value);
        }
    }

    public static void IncrementGlobalVar(string name, float value)
    {

        if (GlobalVariables.ContainsKey(name))
        {
            GlobalVariables[name] = (float)GlobalVariables[name] + value;
        }
        else
        {
            GlobalVariables.Add(name, value);
        }
    }

    public static void ToogleGlobalBoolVar(string name)
    {
        if (GlobalVariables.ContainsKey(name))
        {
            GlobalVariables[name] = !(bool)GlobalVariables[name];
        }
        else
        {
            // A missing flag counts as false, so its first toggle stores true.
            GlobalVariables.Add(name, true);
        }
    }

    public static void SetGlobalVar<T>(string name, T value)
    {
        if (GlobalVariables.ContainsKey(name))
        {
            GlobalVariables[name] = value;
        }
        else
        {
            GlobalVariables.Add(name, value);
        }
    }

    public static T GetGlobalVar<T>(string name) {
        if (GlobalVariables.ContainsKey(name)) {
            // The cast unboxes, so T must match the stored type exactly: a stored int read as
            // float throws InvalidCastException.
            return (T)GlobalVariables[name];
        }

        // A missing name gives default(T), such as 0 for int or false for bool, which cannot be
        // told apart from a stored default.
        return default(T);
    }

    public static T GetGlobalVar<T>(string name, T optional) {
        if (GlobalVariables.ContainsKey(name)) {
            return (T)GlobalVariables[name];
        }

        return optional;
    }

    public static object GetGlobalVar(string name) {
        if (GlobalVariables.ContainsKey(name)) {
            return GlobalVariables[name];
        }

        return null;
    }

    public static void SaveData() {
        FileStream file = new FileStream(Application.persistentDataPath + "/LocalData.dat", FileMode.OpenOrCreate);
        BinaryFormatter formatter = new BinaryFormatter();

        try
        {
            // Only SerializationException is caught; I/O errors propagate after the finally block
            // closes the file.
            formatter.Serialize(file, GlobalVariables);
            Debug.Log("Save Data");
        }
        catch (System.Runtime.Serialization.SerializationException e)
        {
            Debug.Log("Failed to save. Reason: " + e.Message);
        }
        finally
        {
            file.Close();
        }
    }

    public static void LoadData() {
        // On first run, OpenOrCreate makes an empty file. Deserializing it throws
        // SerializationException, which is caught and leaves the table as it was.
        FileStream file = new FileStream(Application.persistentDataPath + "/LocalData.dat", FileMode.OpenOrCreate);

        try
        {
            BinaryFormatter formatter = new BinaryFormatter();
            // The saved root object must be a Hashtable, since it replaces GlobalVariables
            // wholesale.
            GlobalVariables = (Hashtable)formatter.Deserialize(file);
            Debug.Log("Load Data");
        }
        catch (System.Runtime.Serialization.SerializationException e)
        {
            Debug.Log("Failed to load. Reason: " + e.Message);
        }
        finally
        {
            file.Close();
        }
    }

    public static void SavePhoto(Texture2D photo)
    {
        // Create directory if it does not exist
        if (!Directory.Exists(Application.persistentDataPath + "/Photos")) {
            Directory.CreateDirectory(Application.persistentDataPath + "/Photos");
        }

        // Names come from the current tick count, so photos taken at different instants get
        // distinct file names.
        string photoName = string.Format("{0}.png", System.DateTime.Now.Ticks);

        FileStream file = new FileStream(Application.persistentDataPath + "/Photos/" + photoName, FileMode.OpenOrCreate);

        try
        {
            byte[] bytes = photo.EncodeToPNG();
            file.Write(bytes, 0, bytes.Length);
            Debug.Log("Photo saved");
        }
        catch (System.Runtime.Serialization.SerializationException e)
        {
            Debug.Log("Failed to save. Reason: " + e.Message);
        }
        finally
        {
            file.Close();
        }
    }

    public static string[] GetPhotoList()
    {
        // Create directory if it does not exist
        if (!Directory.Exists(Application.persistentDataPath + "/Photos"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Photos");
        }

        return Directory.GetFiles(Application.persistentDataPath + "/Photos", "*.png");
    }

    public static Texture2D LoadPhoto(string photoPath)
    {
        Texture2D photo = null;

        if (File.Exists(photoPath))
        {
            byte[] bytes = File.ReadAllBytes(photoPath);
            // The 2×2 size is a placeholder; LoadImage resizes the texture to the decoded image.
            photo = new Texture2D(2, 2, TextureFormat.RGB24, false);
            photo.LoadImage(bytes);
        } 

        // Null when the file does not exist.
        return photo;
    }

    public static System.DateTime GetPhotoDate(string photo)
    {
        // Reads the file's creation time from the file system, not from its name.
        return File.GetCreationTime(photo);
    }

    public static void DeletePhoto(string photoPath)
    {
        if (File.Exists(photoPath))
        {
            File.Delete(photoPath);
        }
    }

    public static void UploadPhoto(Texture2D photo, FacebookDelegate<IGraphResult> result)
    {
        // Blends the watermark into the bottom-right corner. Texture rows start at the bottom, so
        // y from 0 covers the lowest rows, and x starts at photo.width minus the watermark width.
        // With a 1280-wide photo and a 200-wide watermark, columns 1080 to 1279 take watermark
        // columns 0 to 199.
        Color32[] watermark = Instance.m_WaterMark.GetPixels32();
        Color32[] framebuffer = photo.GetPixels32();

        int offset = photo.width - Instance.m_WaterMark.width;

        for (int y = 0; y < Instance.m_WaterMark.height; y++)
        {
            for (int x = offset, q = 0; x < photo.width; x++, q++)
            {
                Color32 background = framebuffer[y * photo.width + x];
                Color32 over = watermark[y * Instance.m_WaterMark.width + q];
                // Each pixel moves toward the watermark by the watermark's alpha: an opaque
                // watermark pixel replaces the photo pixel, and a transparent one leaves it.
                framebuffer[y * photo.width + x] = Color32.Lerp(background, over, over.a / 255f);
            }
        }

        // The blended pixels go into a new texture, so the photo passed in is not changed.
        Texture2D texture = new Texture2D(photo.width, photo.height, TextureFormat.ARGB32, false);
        texture.SetPixels32(framebuffer);
        texture.Apply();

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", texture.EncodeToPNG(), "ghostbusters.png");
        // Posts the PNG to the current user's photos, and the result delegate receives the Graph
        // response.
        FB.API("me/photos", Facebook.Unity.HttpMethod.POST, result, wwwForm);
    }

    public static void ClearGlobalVars()
    {
        // Clearing also saves, so the empty table overwrites the stored file.
        GlobalVariables = new Hashtable();
        SaveData();
    }
}
