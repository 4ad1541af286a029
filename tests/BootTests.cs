/*
 * Tests the game's boot and managers end to end under xUnit. Each test starts the game through
 * GameHost with its own Lua source and persistent folder, runs frames, and then checks log lines,
 * Lua globals read through Util.CallGlobalMethod, and the objects under
 * GUIRoot/Canvas1/GuiCamera1. Together they cover copying or opening DataFile.db and the message
 * box shown for a bad file, storing blobs and bundles in DBManager and releasing them, turning the
 * version table into text, and downloads from a local HTTP server, including a failed one and the
 * Lua server mode. Bundle and Box are helpers shared by several tests.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BootTests
{
    /// <summary>
    /// Sets a global and defines GameRan to return it, so a test can call GameRan through
    /// Util.CallGlobalMethod and see that the game script ran after boot.
    /// </summary>
    const string strGameLua = "bGameRan = true function GameRan() return bGameRan end";

    /// <summary>A bundle as the game's data holds it: a zip archive of named entries.</summary>
    public static byte[] Bundle(params string[] names)
    {
        // Builds the alternating array GameHost.Zip receives, with each name appearing twice; for
        // example ("flag", "bg") becomes flag, flag, bg, bg.
        string[] pairs = new string[names.Length * 2];
        for (int i = 0; i < names.Length; i++)
        {
            pairs[i * 2] = names[i];
            pairs[i * 2 + 1] = names[i];
        }
        return GameHost.Zip(pairs);
    }

    /// <summary>
    /// Searches only the direct children of GuiCamera1, not deeper descendants, and returns the
    /// first one carrying a LocalMsgBox, or null when there is none; the download test relies on
    /// that null while it waits for the box.
    /// </summary>
    static LocalMsgBox Box()
    {
        Transform parent = GameObject.Find("GUIRoot/Canvas1/GuiCamera1").transform;
        for (int i = 0; i < parent.childCount; i++)
        {
            LocalMsgBox box = parent.GetChild(i).GetComponent<LocalMsgBox>();
            if (box != null)
                return box;
        }
        return null;
    }

    [Fact]
    public void FirstStartCopiesTheDatabaseAndASecondStartOpensIt()
    {
        // A new folder holds no DataFile.db, so the first start has to copy the database and log
        // dbcopyok.
        string strPersistent = Path.Combine(GameHost.NewFolder(), "persistent");
        GameHost.Start("function Main() end", strGameLua, strPersistent);
        Assert.True(GameHost.Logged("boot: dbcopyok"));
        Assert.True(File.Exists(Path.Combine(strPersistent, "DataFile.db")));
        Assert.Equal(true, Util.CallGlobalMethod("GameRan")[0]);
        // After boot the loading slider must stand at 0.83, compared to three decimal places.
        Assert.Equal(0.83f, GameObject.Find("GUIRoot/Canvas1/GuiCamera1/Cover/loading/process").GetComponent<Slider>().value, 3);

        // A second start on the same folder finds the copied file, so it must not copy again;
        // instead it logs the check and the open.
        GameHost.Start("function Main() end", strGameLua, strPersistent);
        Assert.False(GameHost.Logged("boot: dbcopyok"));
        Assert.True(GameHost.Logged("Game_CheckDBOK"));
        Assert.True(GameHost.Logged("boot: dbopenok"));
        Assert.Equal(true, Util.CallGlobalMethod("GameRan")[0]);
    }

    [Fact]
    public void AChangedDatabaseVersionCopiesAgainAndABadFileShowsTheBox()
    {
        string strPersistent = Path.Combine(GameHost.NewFolder(), "persistent");
        Directory.CreateDirectory(strPersistent);
        File.WriteAllText(Path.Combine(strPersistent, "DataFile.db"), "old");
        // Prepare is followed by writing "old" as the stored database version before any frame
        // runs, so the boot sees a version different from AppConst.strDBVersion and copies over
        // the stale file.
        GameHost.Prepare("function Main() end", strGameLua, strPersistent);
        PlayerPrefs.SetString(SettingType.set_dbversion.ToString(), "old");
        GameHost.Frames(3);
        Assert.True(GameHost.Logged("boot: dbcopyok"));
        // A successful copy stores the current version, so the next start with an unchanged file
        // opens it rather than copying.
        Assert.Equal(AppConst.strDBVersion, PlayerPrefs.GetString(SettingType.set_dbversion.ToString()));
        Assert.Equal(true, Util.CallGlobalMethod("GameRan")[0]);

        // Same version, but the file is no database.
        File.WriteAllText(Path.Combine(strPersistent, "DataFile.db"), "this is no database at all, just text");
        GameHost.Start("function Main() end", strGameLua, strPersistent);
        // The version still matches, so the boot tries to open the text file, fails, and shows the
        // message box with a single Ok button.
        Assert.True(GameHost.Logged("boot: dbopenfail"));
        LocalMsgBox box = Box();
        Assert.True(box.gameObject.activeSelf);
        Assert.StartsWith("DB Order is error", box.transform.Find("Text").GetComponent<Text>().text);
        Assert.Equal("Ok", box.transform.Find("blue_retry/Text").GetComponent<Text>().text);
        // Invoking onClick directly runs the listeners at once, so the box must already be hidden
        // on the next line without stepping any frame.
        box.transform.Find("blue_retry").GetComponent<Button>().onClick.Invoke();
        Assert.False(box.gameObject.activeSelf);
    }

    [Fact]
    public void DatabaseKeepsBlobsAndBundlesUntilReleased()
    {
        GameHost.Start();
        DBManager db = GameHost.Mager<DBManager>("DBManager");
        DBCtrData got = null;
        // Type_Updata writes under a key and Type_Get answers through its callback before SetDBCtr
        // returns, which is why got can be checked right away; a second Updata replaces the stored
        // bytes.
        db.SetDBCtr(DBCtrlType.Type_Updata, "k", new byte[] { 1, 0, 2 });
        db.SetDBCtr(DBCtrlType.Type_Get, "k", null, d => got = d);
        Assert.True(got.bSucces);
        Assert.Equal(new byte[] { 1, 0, 2 }, got.ByteData);
        db.SetDBCtr(DBCtrlType.Type_Updata, "k", new byte[] { 9 });
        db.SetDBCtr(DBCtrlType.Type_Get, "k", null, d => got = d);
        Assert.Equal(new byte[] { 9 }, got.ByteData);
        // After Type_Del, a Get still calls back, but with bSucces false and null ByteData.
        db.SetDBCtr(DBCtrlType.Type_Del, "k");
        db.SetDBCtr(DBCtrlType.Type_Get, "k", null, d => got = d);
        Assert.False(got.bSucces);
        Assert.Null(got.ByteData);

        AssetBundle ab = null;
        // The trailing true asks for the data as an AssetBundle; a key that was never stored gives
        // a null bundle.
        db.SetDBCtr(DBCtrlType.Type_Get, "nobundle", null, null, b => ab = b, true);
        Assert.Null(ab);
        db.SetDBCtr(DBCtrlType.Type_Updata, "pics", Bundle("flag", "bg"));
        db.SetDBCtr(DBCtrlType.Type_Get, "pics", null, null, b => ab = b, true);
        AssetBundle again = null;
        // A second Get for the same key must hand back the same cached AssetBundle instance, not a
        // fresh one.
        db.SetDBCtr(DBCtrlType.Type_Get, "pics", null, null, b => again = b, true);
        Assert.Same(ab, again);

        // The images come from the same bundle; released data keeps the loaded sprite.
        Image image = new GameObject("img").AddComponent<Image>();
        object[] back = null;
        GameHost.Mager<ImageManger>("ImageManager").LoadImage2("pics", "flag", image, arr => back = arr);
        Assert.Equal("flag", image.sprite.name);
        Assert.Same(image.sprite, back[1]);
        // RemoveBundleData drops the cached bundle but keeps the sprite already set on the image;
        // the next Get then loads a new bundle instance.
        db.RemoveBundleData("pics");
        Assert.True(image.sprite != null);
        db.SetDBCtr(DBCtrlType.Type_Get, "pics", null, null, b => again = b, true);
        Assert.NotSame(ab, again);
        Sprite bg = again.LoadAsset<Sprite>("bg");
        // Compared with == rather than Assert.Null, since an unloaded UnityEngine.Object equals
        // null only through its overloaded operator while the reference itself is still set.
        db.RemoveBundle("pics");
        Assert.True(bg == null);

        db.SetDBCtr(DBCtrlType.Type_Updata, "tex", Bundle("tex"));
        Material material = new Material();
        bool bLoaded = false;
        ImageManger images = GameHost.Mager<ImageManger>("ImageManager");
        // LoadTexture calls its callback before returning, and ClearAllUiPic destroys the texture
        // it placed on the material.
        images.LoadTexture("tex", material, () => bLoaded = true);
        Assert.True(bLoaded);
        Texture texture = material.mainTexture;
        Assert.Equal("tex", texture.name);
        images.ClearAllUiPic();
        Assert.True(texture == null);
    }

    [Fact]
    public void VersionTableRoundTripsAsText()
    {
        // The version table holds a string and a number; the text produced by GetVersionNum gives
        // both as quoted strings, for example "build":"7".
        GameHost.Start("function Main() end game_local_version = { ver = '1.2.3', build = 7 }");
        Util.CallGlobalMethod("GetTable", "game_local_version");
        string strVersion = null;
        GameHost.Mager<GameManager>("GameManager").GetVersionNum(s => strVersion = s);
        Assert.Contains("\"ver\":\"1.2.3\"", strVersion);
        Assert.Contains("\"build\":\"7\"", strVersion);
    }

    static int FreePort()
    {
        // Port 0 lets the system choose a free loopback port, which is read back before the
        // listener is stopped so that HttpListener can bind to it.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int nPort = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return nPort;
    }

    [Fact]
    public void UpdateDownloadsFromALocalServerAndAFailureOffersRetry()
    {
        int nPort = FreePort();
        HttpListener server = new HttpListener();
        server.Prefixes.Add("http://127.0.0.1:" + nPort + "/");
        server.Start();
        // Serves every request: /files.txt lists Extra.lua, paths starting with /missing get
        // status 404, and any other path gets the text "content of " plus the path. The loop ends
        // when server.Stop makes GetContext throw, and the catch swallows that exception.
        Thread serve = new Thread(() =>
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = server.GetContext();
                    string strPath = ctx.Request.Url.AbsolutePath;
                    byte[] body = Encoding.UTF8.GetBytes(strPath == "/files.txt" ? "Extra.lua\n" : "content of " + strPath);
                    ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath.StartsWith("/missing") ? 404 : 200;
                    ctx.Response.OutputStream.Write(body);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }
        });
        serve.Start();
        try
        {
            string strUrl = "http://127.0.0.1:" + nPort;
            string strPersistent = GameHost.NewFolder();
            // The updatefinish and retrydownload callbacks set bDone and bRetry, which State
            // returns in that order for the asserts.
            GameHost.Start("update_check = { updatefinish = function() bDone = true end, retrydownload = function() bRetry = true end }" +
                " function State() return bDone, bRetry end function Main() end", "", strPersistent);
            GameHost.Lua("update_check.updatetable = { ['up/a.txt'] = '" + strUrl + "/a.txt' } GetTable('update_check.updatetable')");
            // The download arrives over a real socket, so the test polls up to 500 times with 5 ms
            // sleeps, running a frame each time. Two extra frames follow so that updatefinish has
            // run before State is read.
            for (int i = 0; i < 500 && !File.Exists(Path.Combine(strPersistent, "up", "a.txt")); i++)
            {
                Thread.Sleep(5);
                GameHost.Frames(1);
            }
            GameHost.Frames(2);
            Assert.Equal("content of /a.txt", File.ReadAllText(Path.Combine(strPersistent, "up", "a.txt")));
            Assert.Equal(true, Util.CallGlobalMethod("State")[0]);

            // The URL starts with /missing, so the server answers 404 and the game is expected to
            // show the box offering Retry, which calls retrydownload.
            GameHost.Lua("update_check.updatetable = { ['b.txt'] = '" + strUrl + "/missing.txt' } GetTable('update_check.updatetable')");
            for (int i = 0; i < 500 && (Box() == null || !Box().gameObject.activeSelf); i++)
            {
                Thread.Sleep(5);
                GameHost.Frames(1);
            }
            LocalMsgBox box = Box();
            Assert.Equal("Retry", box.transform.Find("blue_retry/Text").GetComponent<Text>().text);
            box.transform.Find("blue_retry").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(true, Util.CallGlobalMethod("State")[1]);
            Assert.False(box.gameObject.activeSelf);

            // The Lua server mode takes the files that files.txt lists, then goes on with the boot.
            GameManager gm = GameHost.Mager<GameManager>("GameManager");
            gm.strLocalIP = "127.0.0.1:" + nPort;
            // Counts the startinitgame lines already logged by earlier boots, so the loop below
            // waits for exactly one more.
            int nInit = Host.LogLines.FindAll(l => l.StartsWith("boot: startinitgame")).Count;
            gm.StartCoroutine(GameHost.Mager<UpdateManager>("UpdateManager").GetLuaDataFormSeverByBuildModel());
            for (int i = 0; i < 500 && Host.LogLines.FindAll(l => l.StartsWith("boot: startinitgame")).Count == nInit; i++)
            {
                Thread.Sleep(5);
                GameHost.Frames(1);
            }
            // Server mode writes the files listed in files.txt under Application.dataPath/Lua, not
            // under the persistent folder.
            Assert.Equal("content of /Extra.lua", File.ReadAllText(Path.Combine(Application.dataPath, "Lua", "Extra.lua")));
            Assert.Equal(nInit + 1, Host.LogLines.FindAll(l => l.StartsWith("boot: startinitgame")).Count);
        }
        finally
        {
            // Stopping the listener in finally also ends the serve thread, because its blocking
            // GetContext then throws.
            server.Stop();
        }
    }
}
