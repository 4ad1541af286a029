/*
 * Drives PanelManager against Lua panel modules whose callbacks append words to tCalls; Calls
 * reads them back as one space-joined string. Start registers one test bundle per name in
 * DBManager before anything loads. Panels load over a couple of frames, so each push is followed
 * by GameHost.Frames before its result is checked. The tests cover stacking, hiding and closing
 * panels, the panel_create hook, failed loads, other object loads and effect caching.
 */
using System;
using LuaFramework;
using UnityEngine;
using Xunit;

public class PanelTests
{
    const string strLua = "tCalls = {} function Calls() return table.concat(tCalls, ' ') end" +
        " local function module(name, uitype) _G[name] = {" +
        "  CallPanelFinish = function(go) tCalls[#tCalls + 1] = 'finish:' .. go.name end," +
        "  Enable = function() tCalls[#tCalls + 1] = 'enable:' .. name end," +
        "  Disable = function() tCalls[#tCalls + 1] = 'disable:' .. name end," +
        "  CloseUI = function() tCalls[#tCalls + 1] = 'close:' .. name end," +
        "  Free = function() tCalls[#tCalls + 1] = 'free:' .. name end," +
        "  GetUIType = function() return uitype end } end" +
        " module('panel_a') module('panel_b', 1) module('panel_c') module('panel_main') function Main() end";

    static PanelManager Start()
    {
        GameHost.Start(strLua);
        DBManager db = GameHost.Mager<DBManager>("DBManager");
        foreach (string strName in new string[] { "panel_a", "panel_b", "panel_c", "panel_main", "fx" })
            db.SetDBCtr(DBCtrlType.Type_Updata, strName, BootTests.Bundle(strName));
        return GameHost.Mager<PanelManager>("PanelManager");
    }

    static string Calls()
    {
        return (string)Util.CallGlobalMethod("Calls")[0];
    }

    [Fact]
    public void PanelsOpenStackHideAndClose()
    {
        PanelManager panels = Start();
        panels.PushPanel("panel_a", 1);
        // A second push while the first load is pending produces no second finish.
        panels.PushPanel("panel_a", 1);
        GameHost.Frames(2);
        LuaBehaviour a = panels.GetUI("panel_a");
        Assert.NotNull(a);
        Assert.Equal("finish:panel_a", Calls());
        panels.PushPanel("panel_a", 1);
        panels.PushPanel("panel_b", 2);
        GameHost.Frames(2);
        LuaBehaviour b = panels.GetUI("panel_b");
        Assert.False(a.gameObject.activeSelf);
        Assert.True(b.gameObject.activeSelf);
        Assert.True(panels.CheckUIActive());
        // Calls accumulates across the test, so later checks look at its tail with EndsWith or
        // Contains.
        Assert.Equal("finish:panel_a disable:panel_a finish:panel_b", Calls());

        // b is of type 1: it stays shown while a comes back to the top.
        panels.PushPanel("panel_a", 1);
        Assert.True(a.gameObject.activeSelf && b.gameObject.activeSelf);
        panels.PushPanel("panel_main", 4);
        GameHost.Frames(2);
        // The named panel is spared, so b stays shown while a is closed; panel_main also stays
        // shown.
        panels.CloseAllUI("panel_b");
        Assert.False(a.gameObject.activeSelf);
        Assert.True(b.gameObject.activeSelf);
        Assert.True(panels.GetUI("panel_main").gameObject.activeSelf);
        Assert.EndsWith("close:panel_a", Calls());
        panels.CloseAllUI();
        Assert.False(panels.CheckUIActive());

        panels.RemoveUI("panel_b");
        GameHost.Frames(1);
        Assert.Null(panels.GetUI("panel_b"));
        // After the destroy frame, the Unity object compares equal to null.
        Assert.True(b == null);
        panels.ReplacePanel("panel_c", 3);
        GameHost.Frames(2);
        Assert.NotNull(panels.GetUI("panel_c"));
        Assert.Null(panels.GetUI("panel_main"));
        // ReplacePanel frees panel_main, the panel it replaces, while panel_a survives.
        Assert.Contains("free:panel_main", Calls());
        Assert.NotNull(panels.GetUI("panel_a"));
        panels.ClearAllUI();
        GameHost.Frames(1);
        Assert.Null(panels.GetUI("panel_a"));
        Assert.True(a == null);
    }

    [Fact]
    public void PanelCreateHandlesTheFinishAndTheBundleDataIsReleasedAfterFiveSeconds()
    {
        PanelManager panels = Start();
        // Once a global panel_create exists, the finish goes to it with the push's number and the
        // object instead of to the module's own CallPanelFinish.
        GameHost.Lua("panel_create = { CallPanelFinish = function(n, go) tCalls[#tCalls + 1] = 'create:' .. n .. ':' .. tostring(go and go.name) end }");
        panels.PushPanel("panel_c", 7);
        GameHost.Frames(2);
        Assert.Equal("create:7:panel_c", Calls());
        DBManager db = GameHost.Mager<DBManager>("DBManager");
        AssetBundle first = null, later = null;
        db.SetDBCtr(DBCtrlType.Type_Get, "panel_c", null, null, ab => first = ab, true);
        GameHost.Frames(60 * 5);
        db.SetDBCtr(DBCtrlType.Type_Get, "panel_c", null, null, ab => later = ab, true);
        // Two Type_Get calls five seconds apart return different bundles, so the cached bundle
        // data was dropped and loaded again, while the panel built from it remains.
        Assert.NotSame(first, later);
        Assert.True(panels.GetUI("panel_c") != null);

        panels.PushPanel("panel_none", 8);
        GameHost.Frames(2);
        // panel_none has no bundle, so the load logs its failure and no UI is kept.
        Assert.True(GameHost.Logged("panel_noneis load Faile"));
        Assert.Null(panels.GetUI("panel_none"));
        // A failed panel can be pushed again, and the panel it hid is shown again; so when the
        // bundle holds no such asset.
        Assert.True(panels.GetUI("panel_c").gameObject.activeSelf);
        db.SetDBCtr(DBCtrlType.Type_Updata, "panel_d", BootTests.Bundle("other"));
        panels.PushPanel("panel_d", 9);
        GameHost.Frames(2);
        // When the bundle exists but lacks the asset, panel_c is hidden and then shown again, and
        // panel_create receives nil.
        Assert.EndsWith("disable:panel_c enable:panel_c create:9:nil", Calls());
        Assert.True(panels.GetUI("panel_c").gameObject.activeSelf);
        panels.PushPanel("panel_none", 8);
        panels.PushPanel("panel_d", 9);
        GameHost.Frames(2);
        // Two failing pushes in a row leave no pending load behind, so neither push is refused as
        // still creating.
        Assert.False(GameHost.Logged("Is Creating"));
        Assert.EndsWith("create:9:nil disable:panel_c enable:panel_c disable:panel_c enable:panel_c create:9:nil", Calls());
    }

    [Fact]
    public void ObjectsAndRootsComeFromTheirBundles()
    {
        PanelManager panels = Start();
        GameObject root = null, board = null, other = null;
        panels.LoadCityRoot("panel_a", go => root = go);
        panels.LoadCityBuildBoard("panel_b", go => board = go);
        panels.CreateOtherObj("panel_c", go => other = go);
        GameHost.Lua("panel_create = { CallPanelFinish = function(n, go) tCalls[#tCalls + 1] = 'obj:' .. n .. ':' .. tostring(go and go.name) end }");
        // LoadObj looks the name up in lower case, as the panel_main clone shows.
        panels.LoadObj("PANEL_MAIN", 5);
        panels.LoadObj("nothing", 6);
        GameHost.Frames(2);
        Assert.Equal("panel_a(Clone)", root.name);
        Assert.Equal("panel_b(Clone)", board.name);
        // The other object is the bundle's prefab itself.
        Assert.Equal("panel_c", other.name);
        // The missing object's nil answer arrives before the real clone.
        Assert.Equal("obj:6:nil obj:5:panel_main(Clone)", Calls());
        // GetConfig returns null for an unknown name.
        Assert.Null(panels.GetConfig("none"));
    }

    [Fact]
    public void EffectPrefabIsKeptAfterTheFirstLoad()
    {
        PanelManager panels = Start();
        GameObject first = null, second = null;
        panels.GetEffectObj("fx", go => first = go);
        GameHost.Frames(2);
        Assert.Equal("fx(Clone)", first.name);
        // Deleting the bundle does not stop the next call, which clones the kept prefab at once
        // without waiting a frame.
        GameHost.Mager<DBManager>("DBManager").SetDBCtr(DBCtrlType.Type_Del, "fx");
        panels.GetEffectObj("fx", go => second = go);
        Assert.NotNull(second);
        Assert.NotSame(first, second);
    }
}
