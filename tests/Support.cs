/*
 * Test helpers that run the game in two ways. HostRun starts the built Host.dll as a child
 * process, feeds it a script of typed lines and returns its printed output, and offers helpers to
 * slice that output. EngineTest runs game classes in this process instead, with a fresh data
 * folder, captured console output and reset static state. Tests in the Engine collection run one
 * at a time because that state is process-wide.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection
{
}

// Runs the built host as its user does: typed lines in, printed lines out, in its own app data folder.
public static class HostRun
{
    /// <summary>
    /// Script prefixes passed first to Run, which joins all parts in order, so a test starts from a
    /// known screen.
    /// </summary>
    public static readonly string[] ToHome = { "wait 6" };
    public static readonly string[] ToVisor = { "wait 6", "tap Start", "wait 4" };
    public static readonly string[] ToGallery = { "wait 6", "tap Gallery", "wait 4" };

    public static string NewDataFolder()
    {
        return Directory.CreateTempSubdirectory("game-").FullName;
    }

    public static string Run(string dataFolder, params string[][] parts)
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8
        };
        info.Environment["UNITY_PERSISTENT_DATA_PATH"] = dataFolder;
        using Process process = Process.Start(info);
        // The trailing newline ends the last command, and closing stdin tells the host that input
        // is over.
        process.StandardInput.Write(string.Join("\n", parts.SelectMany(p => p)) + "\n");
        process.StandardInput.Close();
        // Reading to the end before WaitForExit keeps a full output pipe from blocking the child.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    // The lines printed by each "screen" command, in order.
    public static string[] Screens(string output)
    {
        // Skip(1) drops text before the first marker, and each chunk stops at the next echoed
        // input. For example, "x[screen] A\nB\n> tap\n[screen] C" gives ["A\nB", "C"].
        return output.Split("[screen] ").Skip(1)
            .Select(s => string.Join("\n", s.Split('\n').TakeWhile(l => !l.StartsWith("> ")))).ToArray();
    }

    public static void SavePhotos(string dataFolder, int count)
    {
        Directory.CreateDirectory(Path.Combine(dataFolder, "Photos"));
        for (int i = 0; i < count; i++)
        {
            Texture2D photo = new Texture2D(80, 40, TextureFormat.ARGB32, false);
            // Files are named 0.png through count-1.png.
            File.WriteAllBytes(Path.Combine(dataFolder, "Photos", i + ".png"), photo.EncodeToPNG());
        }
    }

    // The output printed after the given typed line.
    public static string After(string output, string line)
    {
        // If the line was never echoed, IndexOf returns -1 and Substring throws.
        return output.Substring(output.IndexOf("> " + line + "\n"));
    }
}

// Runs the game's classes in this process on the engine stand-in, one test at a time.
[Collection("Engine")]
public abstract class EngineTest : IDisposable
{
    protected readonly string DataFolder = HostRun.NewDataFolder();
    protected readonly StringWriter Output = new StringWriter();
    private readonly TextWriter m_Console = Console.Out;

    protected EngineTest()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataFolder);
        Console.SetOut(Output);
        Engine.AddPrefab("GameManager", Scenes.GameManager);
        GameManager.ClearGlobalVars();
        GameManager.ResetViewsCache();
        UIView.ResetNavigationStack();
    }

    public void Dispose()
    {
        Engine.Quit();
        Console.SetOut(m_Console);
    }

    protected static GameObject StartManagers()
    {
        return (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("GameManager"), new Vector3(), Quaternion.identity);
    }

    protected static void Wait(float seconds)
    {
        // The 0.001 margin absorbs float drift, so seconds 1 with a 0.25 frame time gives exactly
        // 4 steps.
        for (float t = 0f; t < seconds - 0.001f; t += Engine.FrameTime)
        {
            Engine.Step();
        }
    }
}
