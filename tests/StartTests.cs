/*
 * Checks the boot path through GameHost with small Lua chunks. Prepare plus one frame must create
 * the named managers, fill in the loading text and slider, and log the boot steps up to the
 * database check. Start must run Main and expose Lua globals through Util's call helpers.
 */
using System;
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartCreatesEveryManagerAndRunsInitToTheDatabaseCheck()
    {
        // Only one 1/60 s frame runs after Prepare, so the test expects boot to have reached the
        // database check and no further.
        GameHost.Prepare("function Main() end");
        Host.RunFrame(1f / 60);
        Assert.IsType<GameManager>(GameHost.Mager<object>("GameManager"));
        Assert.IsType<ImageManger>(GameHost.Mager<object>("ImageManager"));
        Assert.IsType<SDKManager>(GameHost.Mager<object>("SDK"));
        // Each manager registered under this key must have a runtime type whose name is the key
        // itself.
        foreach (string strName in new string[] { "LuaManager", "PanelManager", "MapManager", "CityManager", "MarchManager", "WarManager", "CacheManager", "ChatManager", "DBManager", "LogManager", "UpdateManager", "MusicManager" })
            Assert.Equal(strName, GameHost.Mager<object>(strName).GetType().Name);
        Assert.Equal("Version:" + AppConst.strGameVersion, GameObject.Find("GUIRoot/Canvas1/GuiCamera1/Cover/loading/Text").GetComponent<Text>().text);
        // The logs pin the order: Game_Start as step 0, then the checkdb line, then Game_CheckDB
        // as step 1.
        Assert.True(GameHost.Logged("BootTime: 0 Game_Start"));
        Assert.True(GameHost.Logged("boot: checkdb"));
        Assert.True(GameHost.Logged("BootTime: 1 Game_CheckDB"));
        // Init's last step: 10 of 100.
        Assert.Equal(0.1f, GameObject.Find("GUIRoot/Canvas1/GuiCamera1/Cover/loading/process").GetComponent<Slider>().value, 3);
    }

    [Fact]
    public void InitStartRunsMainLuaAndTheRegisteredFunctionsAnswer()
    {
        GameHost.Start("function Main() bMainRan = true end function Report() return bMainRan end");
        Assert.Equal(true, Util.CallGlobalMethod("Report")[0]);
        // 3600 seconds after the epoch must print as one o'clock on the first day, in
        // year/month/day form.
        Assert.Equal("1970/01/01 01:00:00", Util.CallGlobalMethod("GetUTCTime", 3600)[0]);
    }

    [Fact]
    public void CallMethodReturnsTheResultsOrNullForAMissingFunction()
    {
        GameHost.Start("testmod = { add = function(a, b) return a + b, 'sum' end } function Main() end");
        object[] res = Util.CallMethod("testmod", "add", 2, 3);
        // Lua numbers come back as double, so 2 + 3 is compared as 5.0, followed by the second
        // return value.
        Assert.Equal(new object[] { 5.0, "sum" }, res);
        // A missing function and a missing module table both give null, not an empty array.
        Assert.Null(Util.CallMethod("testmod", "missing"));
        Assert.Null(Util.CallMethod("nomodule", "missing"));
    }
}
