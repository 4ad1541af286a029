/*
 * Checks GameManager's settings, stored account data, user data lookups, clock, name checks,
 * screen layout, cover fades, message box and input handling. Each test boots through GameHost
 * with Lua stubs. Callbacks from C# into Lua are captured by Record, so Last(i) reads the i-th
 * argument of the latest one. Tests that give several Start calls one persistent folder check what
 * survives a restart.
 */
using System;
using System.IO;
using LuaFramework;
using LuaInterface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameManagerTests
{
    /// <summary>
    /// getuseid stores account fields for Account(i), and ClickButtonEffect stores a tap's x and y
    /// in tLast. CloseRepairClick and retrydownload set the flags that Repair and Retry read.
    /// </summary>
    const string strLua = "function getuseid(...) tAccount = { ... } end function Account(i) return tAccount[i] end" +
        " function Record(...) tLast = { ... } end function Last(i) return tLast and tLast[i] end" +
        " function ClickButtonEffect(v) tLast = { v.x, v.y } end" +
        " panel_cityeffect = { CloseRepairClick = function() bRepair = true end } function Repair() return bRepair end" +
        " update_check = { retrydownload = function() bRetry = true end } function Retry() return bRetry end" +
        " function Main() end";

    /// <summary>A Lua function that records its arguments for Last(i).</summary>
    static LuaFunction Recorder()
    {
        return (LuaFunction)GameHost.Lua("return Record")[0];
    }

    static object Last(int i)
    {
        return Util.CallGlobalMethod("Last", i)[0];
    }

    [Fact]
    public void SettingsAreSavedForTheNextStart()
    {
        string strPersistent = Path.Combine(GameHost.NewFolder(), "persistent");
        GameManager gm = GameHost.Start(strLua, "", strPersistent);
        AudioSource[] sources = GameHost.Mager<MusicManager>("MusicManager").gameObject.GetComponents<AudioSource>();
        // The boot plays the loading music on the first audio source; the second carries sounds,
        // which SetSoundOn(false) mutes.
        Assert.True(sources[0].isPlaying);
        Assert.Equal("loading", sources[0].clip.name);
        gm.SetMusicOn(false);
        Assert.False(sources[0].isPlaying);
        gm.SetMusicOn(true);
        Assert.True(sources[0].isPlaying);
        gm.SetSoundOn(false);
        Assert.True(sources[1].mute);

        // 3072 MB of memory when nothing is saved.
        Assert.Equal((int)Phone_Performance_Level.LEVEL_2048M, gm.GetPhoneLevel());
        gm.SetPhoneLevel(0);
        gm.SetPhoneLevel(4);
        // Setting 4 does not store 4: the level reads 3 afterwards.
        Assert.Equal(3, gm.GetPhoneLevel());
        gm.SetPhoneLevel(1);
        Assert.True(gm.IsOptimize(Phone_Performance_Level.LEVEL_1024M));
        gm.SetOptimize(true);
        // Turning optimization on changes which levels report it: 1024M no longer does, 512M still
        // does.
        Assert.False(gm.IsOptimize(Phone_Performance_Level.LEVEL_1024M));
        Assert.True(gm.IsOptimize(Phone_Performance_Level.LEVEL_512M));
        gm.bMusicON = false;
        // The value passed to SaveSeting comes back as nLang after the restart, along with music
        // off, the sound turned off earlier and phone level 1.
        gm.SaveSeting(1);

        gm = GameHost.Start(strLua, "", strPersistent);
        Assert.False(gm.bMusicON);
        Assert.False(gm.bSoundON);
        Assert.Equal(1, gm.GetPhoneLevel());
        Assert.Equal(1, gm.nLang);
        Assert.False(GameHost.Mager<MusicManager>("MusicManager").gameObject.GetComponents<AudioSource>()[0].isPlaying);
        gm.SetLanguage(4);
        gm = GameHost.Start(strLua, "", strPersistent);
        Assert.Equal(4, gm.nLang);
    }

    [Fact]
    public void AccountServerIpCountryAndNewPlayerAreRemembered()
    {
        string strPersistent = Path.Combine(GameHost.NewFolder(), "persistent");
        GameHost.Prepare(strLua, "", strPersistent);
        // Set between Prepare and the boot frames so the boot reads it; the boot then deletes the
        // key and sets bNewPlayer.
        PlayerPrefs.SetInt("newplayer", 1);
        GameHost.Frames(3);
        GameManager gm = GameHost.Mager<GameManager>("GameManager");
        Assert.True(gm.bNewPlayer);
        Assert.False(PlayerPrefs.HasKey("newplayer"));
        gm.GetServerIp(Recorder());
        // With nothing saved, the callback gets 'none' as the ip, and an address without a comma
        // still gets 'none' as the port. 'ip,port' is split at the comma, and the full text shows
        // in IpText with its parent active.
        Assert.Equal("none", Last(1));
        gm.SetServerIp("1.2.3.4");
        gm.GetServerIp(Recorder());
        Assert.Equal("none", Last(2));
        gm.SetServerIp("1.2.3.4,8080");
        gm.GetServerIp(Recorder());
        Assert.Equal("1.2.3.4", Last(1));
        Assert.Equal("8080", Last(2));
        Assert.Equal("1.2.3.4,8080", gm.IpText.text);
        Assert.True(gm.IpText.transform.parent.gameObject.activeSelf);
        gm.SetContry("cn");
        Assert.False(gm.bNewPlayer);
        // After the restart, the fourth and fifth arguments come back as the server and region
        // ids, and the first and sixth as the first and sixth fields handed to getuseid.
        gm.SetLocalData("acc", "pw", "1001", "12", "3", "quick");
        Assert.Equal("acc", gm.GetUserAccount());

        gm = GameHost.Start(strLua, "", strPersistent);
        Assert.False(gm.bNewPlayer);
        Assert.Equal("acc", gm.GetUserAccount());
        Assert.Equal(12, gm.GetServerID());
        Assert.Equal(3, gm.GetRegionID());
        Assert.Equal("cn", gm.GetContry());
        gm.GetRecordAccount();
        Assert.Equal("acc", Util.CallGlobalMethod("Account", 1)[0]);
        Assert.Equal("quick", Util.CallGlobalMethod("Account", 6)[0]);
    }

    [Fact]
    public void UserDataAndServerTime()
    {
        GameManager gm = GameHost.Start(strLua);
        // Before Lua hands over user_info, these lookups give null.
        Assert.Null(gm.GetUserDataByKey("id"));
        Assert.Null(gm.GetUserDataByKeyArray("alliance", "id"));
        GameHost.Lua("_GameData = { user_info = { id = 9, name = 'n', alliance = { id = 0 } } } GetTable('_GameData.user_info')");
        gm.UpdateUserdata("name", "m");
        gm.UpdateUserdata("nokey", 1);
        Assert.Equal("m", gm.GetUserDataByKey("name"));
        Assert.Null(gm.GetUserDataByKey("nokey"));
        Assert.False(gm.IsAllianceMember(0));
        Assert.False(gm.IsMe(8L));

        // Times in milliseconds: set at frame 4 (66.67 ms), read at frame 152 (2533.33 ms).
        GameHost.Frames(1);
        gm.SetSystemTime(1000000, 0);
        GameHost.Frames(148);
        // Server time is the set server time plus the local time elapsed since then: 1000000 +
        // (2533 - 66) = 1002467, with local times truncated to whole milliseconds.
        Assert.Equal(1002467L, gm.GetCurServerTime());
        long nServer, nLocal;
        gm.GetStartTime(out nServer, out nLocal);
        Assert.Equal(1000000L, nServer);
        Assert.Equal(66L, nLocal);
        Assert.Equal(2533L, gm.GetCurTime());
    }

    [Fact]
    public void NameAndPasswordChecks()
    {
        GameManager gm = GameHost.Start(strLua);
        // Names need four or more characters and may be email addresses with dots; a space fails
        // both names and passwords.
        Assert.True(gm.CheckUserName("abcd"));
        Assert.False(gm.CheckUserName("abc"));
        Assert.True(gm.CheckUserName("a.bc@mail.com"));
        Assert.False(gm.CheckUserName("a b@mail"));
        Assert.True(gm.CheckPassword("abcd1234"));
        Assert.False(gm.CheckPassword("has space"));
        Assert.True(gm.CheckNameRegexp("a#b", "[#$]"));
        Assert.False(gm.CheckNameRegexp("ab", "[#$]"));
    }

    [Fact]
    public void ValuesStoredThroughTheDatabase()
    {
        GameManager gm = GameHost.Start(strLua);
        gm.LoadPrivateChatList(Recorder());
        Assert.Equal("", Last(1));
        gm.SavePrivateChatList("hello");
        gm.LoadPrivateChatList(Recorder());
        Assert.Equal("hello", Last(1));

        gm.CheckIsCreateNewAccount(Recorder());
        Assert.Equal(false, Last(1));
        gm.SetDataToDB("loginout", "1", Recorder());
        Assert.Null(Last(1));
        gm.CheckIsCreateNewAccount(Recorder());
        // The loginout value makes the check report true once and then false, so the check
        // consumes it; SetDataToDB answers its callback with nil.
        Assert.Equal(true, Last(1));
        gm.CheckIsCreateNewAccount(Recorder());
        Assert.Equal(false, Last(1));

        // The key is deleted first, so the check passes only if SetVersionNum writes it.
        PlayerPrefs.DeleteKey(SettingType.set_dbversion.ToString());
        gm.SetVersionNum();
        Assert.Equal(AppConst.strDBVersion, PlayerPrefs.GetString(SettingType.set_dbversion.ToString()));
    }

    [Fact]
    public void ScreensCoverAndLoginButton()
    {
        GameHost.Prepare(strLua);
        Host.SetScreen(1280, 720);
        GameHost.Frames(3);
        GameManager gm = GameHost.Mager<GameManager>("GameManager");
        // The view keeps 9:16 at the screen's height: 720 * 9 / 16 = 405 pixels, 405 / 1280 =
        // 0.31640625 of the width, centred at (1280 - 405) / 2 / 1280 = 0.341796875.
        Assert.Equal(0.341796875f, gm.SceneCamera.rect.x, 5);
        Assert.Equal(0.31640625f, gm.UICam.rect.width, 5);
        Assert.Equal(720f / 405f, gm.fCurW, 4);

        bool bShown = false, bHidden = false;
        // The cover fades in over about half a second: it is not done after 29 frames and is done
        // after 31.
        gm.ShowCoverImage(() => bShown = true);
        Assert.Equal(0f, gm.DownTrans.color.a);
        GameHost.Frames(29);
        Assert.False(bShown);
        GameHost.Frames(2);
        Assert.True(bShown);
        Assert.Equal(1f, gm.DownTrans.color.a);
        gm.HideCoverImage(() => bHidden = true);
        GameHost.Frames(13);
        Assert.True(bHidden);
        Assert.False(gm.DownTrans.gameObject.activeSelf);
        Assert.False(gm.UpTrans.gameObject.activeSelf);

        // In this check the first three flags match Canvas, WindowRoot and OtherRoot.
        gm.SetWorldActive(false, true, false, true);
        Assert.False(gm.Canvascr.gameObject.activeSelf);
        Assert.True(gm.WindowRoot.gameObject.activeSelf);
        Assert.False(gm.OtherRoot.gameObject.activeSelf);
        gm.SetWorldActive(true, true, true, true);
        // About a second after the world returns, Lua's CloseRepairClick has run.
        GameHost.Frames(61);
        Assert.Equal(true, Util.CallGlobalMethod("Repair")[0]);

        gm.SetGameCoverEnable(false);
        Assert.False(Util.Get<Image>(gm.GUIRoot, "Canvas1/GuiCamera1/Cover").enabled);
        Assert.False(Util.Get<BoxCollider>(gm.GUIRoot, "Canvas1/GuiCamera1/Cover").enabled);
        // Enabling graphics points the canvas at the scene camera; disabling drops the camera and
        // turns off the raycaster.
        gm.SetGraphicEnable(true);
        Assert.Same(gm.SceneCamera, gm.Canvascr.worldCamera);
        gm.SetGraphicEnable(false);
        Assert.False(gm.RayCasterScr.enabled);
        Assert.Null(gm.Canvascr.worldCamera);
        gm.SetCameraSize(0.1f);
        Assert.Equal(256f, gm.SceneCamera.orthographicSize);
        gm.SetCameraSize(5f);
        Assert.Equal(1150f, gm.SceneCamera.orthographicSize);
        gm.SetMarchRootAct(false);
        Assert.False(gm.TopLayerTrans.gameObject.activeSelf);
        Assert.False(gm.LineRoot.gameObject.activeSelf);
        gm.ShowTradeAnima(true);
        gm.ShowBeAtkAnima(true);
        Assert.True(gm.GUIRoot.transform.Find("Canvas1/GuiCamera1/Trade").gameObject.activeSelf);
        Assert.True(gm.GUIRoot.transform.Find("Canvas1/GuiCamera1/BeAtk").gameObject.activeSelf);
        gm.SetVersionText("2.0");
        Assert.Equal("Version:2.0", gm.VerSionText.text);

        gm.SetLoginBtnAct(true);
        Assert.True(gm.Login_Btn.gameObject.activeSelf);
        gm.Login_Btn.onClick.Invoke();
        Assert.True(GameHost.Logged("QuickSDK.login"));

        // A tablet taller than 1280 pixels is letterboxed by its own height.
        GameHost.Prepare(strLua);
        Host.SetScreen(2048, 2732);
        GameHost.Frames(3);
        // 2732 * 9 / 16 = 1536.75 pixels wide, about 0.7504 of the 2048-pixel width.
        Assert.Equal(2732f * 9 / 16 / 2048, GameHost.Mager<GameManager>("GameManager").SceneCamera.rect.width, 4);
    }

    [Fact]
    public void MessageBoxButtonsAndTheWaitPanel()
    {
        GameManager gm = GameHost.Start(strLua);
        // One button serves every message type; OPenMsg sets its action and its label by type.
        Button btn = gm.LocalBox.transform.Find("blue_retry").GetComponent<Button>();
        Text text = gm.LocalBox.transform.Find("blue_retry/Text").GetComponent<Text>();
        gm.LocalBox.OPenMsg("retry", MsgType.Type_UpdateFail);
        btn.onClick.Invoke();
        Assert.Equal(true, Util.CallGlobalMethod("Retry")[0]);
        gm.LocalBox.OPenMsg("ok", MsgType.None);
        Assert.Equal("Ok", text.text);
        btn.onClick.Invoke();
        Assert.False(gm.LocalBox.gameObject.activeSelf);
        gm.LocalBox.OPenMsg("version", MsgType.Type_VerSionFail);
        Assert.Equal("Quit", text.text);
        Assert.False(Host.bQuit);
        btn.onClick.Invoke();
        Assert.True(Host.bQuit);

        Assert.False(gm.IsShowWaitObj());
        // Only WaitObj is read between the two IsShowWaitObj checks, so reading it brings up the
        // wait object under LoginRoot.
        Assert.Same(gm.LoginRoot, gm.WaitObj.transform.parent);
        Assert.True(gm.IsShowWaitObj());
        gm.WaitObj.gameObject.SetActive(false);
        Assert.False(gm.IsShowWaitObj());
    }

    [Fact]
    public void InputFocusQuitAndGameState()
    {
        GameManager gm = GameHost.Start(strLua);
        Host.Tap(new Vector3(460, 740, 0));
        GameHost.Frames(1);
        Assert.Null(Last(1));
        Assert.True(gm.SetCurGameState(9));
        Assert.Equal(9, gm.GetGameState());
        Host.Tap(new Vector3(460, 740, 0));
        GameHost.Frames(1);
        // In state 9 ClickButtonEffect gets the tap relative to the screen centre: 460 - 360 = 100
        // and 740 - 640 = 100 on the 720 by 1280 screen.
        Assert.Equal(100.0, Last(1));
        Assert.Equal(100.0, Last(2));
        Assert.Equal(new Vector3(100, 100, 0), gm.GetMousePos());
        Assert.True(gm.SetCurGameState(13));
        Assert.Equal(9, gm.GetGameState());
        Assert.True(gm.SetCurGameState((int)GameState.Game_ConnectSever));
        Assert.True(gm.SetCurGameState((int)GameState.Game_StartGame));

        Host.SendFocus(false);
        // Losing focus drops the frame rate to 1 and logs TalkingDataGA.OnEnd; regaining focus
        // restores 60.
        Assert.Equal(1, Application.targetFrameRate);
        Assert.True(GameHost.Logged("TalkingDataGA.OnEnd"));
        Host.SendFocus(true);
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, gm.GetSystemInfo("open_udid"));
        Assert.Equal("", gm.GetSystemInfo("os_version"));

        gm.StartCoroutine(gm.GetMemoryInfo());
        GameHost.Frames(60 * 31);
        Assert.Equal(2, Host.LogLines.FindAll(l => l.StartsWith("server: devlog:TotalAllocatedMemory")).Count);

        Host.PressKey(KeyCode.Escape);
        GameHost.Frames(1);
        Assert.True(Host.bQuit);
        Assert.True(GameHost.Logged("TalkingDataGA.OnKill"));
    }
}
