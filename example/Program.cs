using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Does the Unity player's part: paths, a 720 x 1280 screen, the scene, Main, and frames at 60 per
/// second until the game quits or the time is up. Arguments: the Lua folder (default example/Lua),
/// the persistent data folder (default one under the system temp folder), seconds to run.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string strLua = Path.GetFullPath(args.Length > 0 ? args[0] : "example/Lua");
        string strPersistent = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "game-persistent"));
        float fSeconds = args.Length > 2 ? float.Parse(args[2], System.Globalization.CultureInfo.InvariantCulture) : 5f;
        if (Path.GetFileName(strLua.TrimEnd('/')) != "Lua")
        {
            Console.Error.WriteLine("The Lua folder must be named Lua: " + strLua);
            return 2;
        }
        Host.Reset();
        Host.SetPaths(Path.GetDirectoryName(strLua.TrimEnd('/')), Path.GetFullPath("Assets/StreamingAssets"), strPersistent);
        Host.SetScreen(720, 1280);
        GameScene.Build().AddComponent<LuaFramework.Main>();
        // 60 frames a second, paced to the clock.
        System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
        for (int nFrame = 1; nFrame <= (int)(fSeconds * 60) && !Host.bQuit; nFrame++)
        {
            Host.RunFrame(1f / 60);
            int nWait = (int)(nFrame * 1000 / 60 - watch.ElapsedMilliseconds);
            if (nWait > 0)
            {
                System.Threading.Thread.Sleep(nWait);
            }
        }
        Console.WriteLine(Host.bQuit ? "The game quit." : "Ran " + fSeconds + " s.");
        return 0;
    }
}
