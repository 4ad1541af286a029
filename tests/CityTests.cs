/*
 * Checks the city view built by the game's managers: each test boots the game with a small Lua
 * script, calls CityManager or GameManager, and inspects the scene objects, camera and Lua globals
 * that change. Time passes only through GameHost.Frames at 1/60 s per frame, so the frame counts
 * stand for durations. EnterCity sets up tests that need the ground laid; the others use what the
 * boot alone creates.
 */
using System;
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CityTests
{
    /// <summary>
    /// panel_main.Enable sets bMain, so MainOn can report whether entering the city called it.
    /// getMapBuildName turns a building type into a label, e.g. type 2 into 'build2'.
    /// </summary>
    const string strLua = "panel_main = { Enable = function() bMain = true end } function MainOn() return bMain end" +
        " function getMapBuildName(t) return 'build' .. t end function Main() end";

    static CityManager City
    {
        // Looked up on every read, so it follows the manager of whichever boot GameHost.Start ran
        // last.
        get { return GameHost.Mager<CityManager>("CityManager"); }
    }

    static GameManager EnterCity()
    {
        GameManager gm = GameHost.Start(strLua);
        string[] names = new string[32];
        for (int i = 0; i < 32; i++)
            names[i] = "cityground_" + i;
        // Registers 32 ground sprite names, cityground_0 to cityground_31, under the cityground
        // key before CreateCity needs them.
        GameHost.Mager<DBManager>("DBManager").SetDBCtr(DBCtrlType.Type_Updata, "cityground", BootTests.Bundle(names));
        gm.CreateCity();
        // Creation finishes in later frames: the flag is still false right after CreateCity, and
        // 40 frames, about 0.67 s, are given for it.
        Assert.False(City.IsCreateCity);
        GameHost.Frames(40);
        return gm;
    }

    [Fact]
    public void EnteringTheCityLaysItsGroundAfterTheCover()
    {
        EnterCity();
        Assert.True(City.IsCreateCity);
        Transform map = GameObject.Find("GUIRoot/Canvas/CityMap/Map").transform;
        Assert.NotNull(map.Find("cityground_31"));
        Assert.Null(map.Find("cityground_32"));
        Image first = map.Find("cityground_0").GetComponent<Image>();
        Assert.Equal("cityground_0", first.sprite.name);
        Assert.Equal(new Vector3(-1792, 768, 0), first.transform.localPosition);
        Assert.Equal(new Vector3(1792, -768, 0), map.Find("cityground_31").localPosition);
        Assert.Equal(true, Util.CallGlobalMethod("MainOn")[0]);
        City.ExitCity();
        Assert.False(map.parent.gameObject.activeSelf);
    }

    [Fact]
    public void BuildingLevelsAndNamesComeFromTheLuaBuildingTable()
    {
        GameHost.Start("_GameData = { building_info_kv = { [101] = { type = 10, level = 3 }, [102] = { type = 10, level = 6 }, [103] = { type = 2, level = 1 } } }" +
            " function getMapBuildName(t) return 'build' .. t end function Main() GetTable('_GameData.building_info_kv') end");
        // Type 10 has buildings at levels 3 and 6 and 6 is expected, so FightTown must be type 10.
        // A type with no building, such as 7, gives 0.
        Assert.Equal(6, City.GetBuildLV((int)SpecialBuild.FightTown));
        Assert.Equal(1, City.GetBuildLV(2));
        Assert.Equal(0, City.GetBuildLV(7));

        // Rewrites each name label, found by building id under Build, through getMapBuildName with
        // that building's type.
        GameHost.Mager<GameManager>("GameManager").RefreshByLanguageChange();
        Assert.Equal("build2", GameObject.Find("GUIRoot/Canvas/CityMap/Map/Build/103/name").GetComponent<Text>().text);
        Assert.Equal("build10", GameObject.Find("GUIRoot/Canvas/CityMap/Map/Build/101/name").GetComponent<Text>().text);
    }

    [Fact]
    public void CameraMovesReachTheirPositionAfterTheirTime()
    {
        GameManager gm = GameHost.Start();
        Transform camera = gm.SceneCamera.transform;
        camera.position = new Vector3(0, 0, -10);
        City.SetAutoMove(new Vector3(100, 200, 5), 1f);
        GameHost.Frames(30);
        // Progress is linear: after 30 of 60 frames the camera is halfway, 50 of 100 in x, and it
        // keeps its own z of -10 rather than the target's 5.
        Assert.Equal(50f, camera.position.x, 0);
        GameHost.Frames(31);
        Assert.Equal(new Vector3(100, 200, -10), camera.position);

        GameObject b101 = GameObject.Find("GUIRoot/Canvas/CityMap/Map/Build/101");
        City.MoveToBuild(101, 0.5f);
        GameHost.Frames(31);
        Assert.Equal(new Vector3(-400, 300, -10), camera.position);

        bool bClicked = false;
        b101.GetComponent<Button>().onClick.AddListener(() => bClicked = true);
        City.GuideToClickBuild(b101, 0.2f);
        Assert.False(bClicked);
        // 13 frames are about 0.217 s, just past the 0.2 s delay, after which the building's
        // button is clicked.
        GameHost.Frames(13);
        Assert.True(bClicked);
    }

    [Fact]
    public void SceneryAnimationsPauseResumeAndMirror()
    {
        GameManager gm = GameHost.Start();
        CommonAnima common = GameObject.Find("GUIRoot/Canvas/CityMap/Map/Anima/solider_an/CommonAnima").GetComponent<CommonAnima>();
        GameObject soldier = common.transform.Find("anima").gameObject;
        Image image = soldier.GetComponent<Image>();
        Animator anim = soldier.GetComponent<Animator>();

        common.nDir = 7;
        GameHost.Frames(1);
        // Direction 7 plays the idle state of index 2 turned 180 degrees about y, a mirror image;
        // direction 3 plays index 3 unturned.
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName(MathScr.IdleAnimaArray[2]));
        Assert.Equal(180f, soldier.transform.localEulerAngles.y);
        common.nDir = 3;
        GameHost.Frames(1);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName(MathScr.IdleAnimaArray[3]));
        Assert.Equal(0f, soldier.transform.localEulerAngles.y);

        // Leaving the city's canvas pauses the scenery; coming back resumes it with a fade-in.
        gm.SetWorldActive(false, true, true, true);
        Assert.True(common.IsPause());
        Assert.False(anim.enabled);
        Assert.False(soldier.activeSelf);
        gm.SetWorldActive(true, true, true, true);
        Assert.False(common.IsPause());
        Assert.True(anim.enabled && soldier.activeSelf);
        Assert.Equal(0f, image.color.a);
        GameHost.Frames(13);
        Assert.Equal(1f, image.color.a);
    }

    [Fact]
    public void ResetGameClearsCityUserDataAndBuildings()
    {
        GameManager gm = EnterCity();
        GameHost.Lua("_GameData = { user_info = { id = 5 }, building_info_kv = { a = { type = 10, level = 2 } } }" +
            " GetTable('_GameData.user_info') GetTable('_GameData.building_info_kv')");
        Assert.Equal(2, City.GetBuildLV(10));
        gm.ResetGame();
        GameHost.Frames(1);
        Assert.False(City.IsCreateCity);
        Assert.Null(GameObject.Find("GUIRoot/Canvas/CityMap"));
        Assert.Null(gm.GUIRoot.transform.Find("Canvas/CityMap/Map/cityground_0"));
        Assert.Null(gm.GetHash());
        Assert.Equal(0, City.GetBuildLV(10));
        Assert.False(gm.TopLayerTrans.gameObject.activeSelf);
    }
}
