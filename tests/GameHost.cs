/*
 * Boots the game for tests. Prepare resets Host and writes the test's Main.lua and Game.lua into a
 * new temporary folder. It points Host at that folder, the project's StreamingAssets and a
 * persistent folder, sets a 720 by 1280 screen and adds Main; Start then runs three frames to
 * finish the boot. Tests reach managers through Mager, pass time with Frames and run Lua through
 * Lua.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using LuaFramework;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does, on the example's scene, with the test's own Lua scripts.
/// </summary>
public static class GameHost
{
    public static string Root
    {
        get
        {
            // Climbs from the test binaries until a folder holding Game.slnx appears, so tests
            // must run inside that tree.
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Game.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    public static string NewFolder()
    {
        // A new GUID per call keeps each boot's scripts and default persistent data apart.
        string dir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "Lua"));
        return dir;
    }

    /// <summary>A fresh scene at time 0 with Main on it; persistent data in strPersistent.</summary>
    public static string Prepare(string strMainLua, string strGameLua = "", string strPersistent = null)
    {
        Host.Reset();
        Host.bEcho = false;
        string dir = NewFolder();
        File.WriteAllText(Path.Combine(dir, "Lua", "Main.lua"), strMainLua);
        File.WriteAllText(Path.Combine(dir, "Lua", "Game.lua"), strGameLua);
        // Boots given the same persistent path read what earlier boots saved there.
        strPersistent = strPersistent ?? Path.Combine(dir, "persistent");
        Host.SetPaths(dir, Path.Combine(Root, "Assets", "StreamingAssets"), strPersistent);
        Host.SetScreen(720, 1280);
        GameScene.Build().AddComponent<Main>();
        return strPersistent;
    }

    /// <summary>Prepares and runs the boot to its end (a few frames).</summary>
    public static GameManager Start(string strMainLua = "function Main() end", string strGameLua = "", string strPersistent = null)
    {
        Prepare(strMainLua, strGameLua, strPersistent);
        Frames(3);
        return Mager<GameManager>("GameManager");
    }

    public static T Mager<T>(string strName) where T : class
    {
        return AppFacade.Instance.GetManager<T>(strName);
    }

    /// <summary>
    /// Each frame defaults to 1/60 s, so 60 frames make one second in the tests' timings.
    /// </summary>
    public static void Frames(int nCount, float fDelta = 1f / 60)
    {
        for (int i = 0; i < nCount; i++)
            Host.RunFrame(fDelta);
    }

    /// <summary>A zip archive of name, text pairs.</summary>
    public static byte[] Zip(params string[] pairs)
    {
        MemoryStream ms = new MemoryStream();
        // Disposing the archive writes its directory, so ToArray comes after the using block;
        // leaveOpen keeps the stream readable by then.
        using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            for (int i = 0; i < pairs.Length; i += 2)
            {
                using (Stream s = zip.CreateEntry(pairs[i]).Open())
                    s.Write(Encoding.UTF8.GetBytes(pairs[i + 1]));
            }
        }
        return ms.ToArray();
    }

    public static object[] Lua(string strChunk)
    {
        // Compiles the chunk with Lua's load and calls it, returning what the chunk returns, e.g.
        // a function for 'return Record'.
        return ((LuaInterface.LuaFunction)Util.CallGlobalMethod("load", strChunk)[0]).Call();
    }

    public static bool Logged(string str)
    {
        return Host.LogLines.Exists(l => l.Contains(str));
    }
}
