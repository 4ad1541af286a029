/*
 * Exercises the world map end to end with cells of 144 by 71.111115 and origin vOrignal. First,
 * MathScr's cell, piece, geometry, easing, byte and UV helpers are checked against fixed numbers.
 * EnterWorld then puts a config, per-piece cell records, one scenery entry and picture bundles
 * into DBManager, starts a Lua chunk that logs calls made into it, creates the world and steps
 * frames. The later tests build on that state. They feed grid data through _GameData and
 * MapManager.RefreshBuildData, then read results from the transform tree, the scene camera, mesh
 * UVs and colours, and the Lua call log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WorldTests
{
    /// <summary>
    /// Top-left corner of the 1440 by 2560 map that EnterWorld configures: minus half the width,
    /// plus half the height.
    /// </summary>
    static readonly Vector3 vOrignal = new Vector3(-720, 1280, 0);

    [Fact]
    public void CellsRoundTripAcrossPieceBordersAndMapEdges()
    {
        // Cells on both sides of piece borders, plus (511, 511), the far corner of the 512-wide
        // grid used by CoverArrayPosToPos below.
        foreach (int[] cell in new int[][] { new[] { 0, 0 }, new[] { 4, 0 }, new[] { 5, 0 }, new[] { 4, 35 }, new[] { 4, 36 }, new[] { 9, 71 }, new[] { 511, 511 }, new[] { 0, 1 } })
        {
            // Cell to diamond centre and back must round-trip for every listed cell.
            Vector3 v = MathScr.CacluateVectorByBuild(cell[0], cell[1], 144f, 71.111115f, vOrignal);
            int nX, nY;
            MathScr.CacluateBuildPos(v, vOrignal, 144f, 71.111115f, out nX, out nY);
            Assert.Equal(cell[0], nX);
            Assert.Equal(cell[1], nY);
            // A point inside the diamond, off its centre, is the same cell.
            MathScr.CacluateBuildPos(v + new Vector3(60, -5, 0), vOrignal, 144f, 71.111115f, out nX, out nY);
            Assert.Equal(cell[0], nX);
            Assert.Equal(cell[1], nY);
        }
        // Cell 4 of an even row straddles the border and belongs to the piece on its left;
        // row 35 is the last of the first piece row, row 36 the first of the next.
        int px, py;
        MathScr.GetMapArrayPos(MathScr.CacluateVectorByBuild(4, 0, 144f, 71.111115f, vOrignal), vOrignal, out px, out py);
        Assert.Equal(new[] { 0, 0 }, new[] { px, py });
        // (5, 35) is in piece (1, 0) and (5, 36) in (1, 1), so a piece is 5 columns by 36 rows,
        // matching the 180 records per piece that EnterWorld writes.
        MathScr.GetMapArrayPos(MathScr.CacluateVectorByBuild(5, 35, 144f, 71.111115f, vOrignal), vOrignal, out px, out py);
        Assert.Equal(new[] { 1, 0 }, new[] { px, py });
        MathScr.GetMapArrayPos(MathScr.CacluateVectorByBuild(5, 36, 144f, 71.111115f, vOrignal), vOrignal, out px, out py);
        Assert.Equal(new[] { 1, 1 }, new[] { px, py });
        // A 1440 by 2560 size with 720 by 1280 pieces gives a 2 by 2 grid; a point a unit up-left
        // of zero lands in (0, 0), and one down-right lands in (1, 1).
        MathScr.GetArrayPos(new Vector3(-1, 1, 0), new Vector3(1440, 2560, 0), 720f, 1280f, out px, out py);
        Assert.Equal(new[] { 0, 0 }, new[] { px, py });
        MathScr.GetArrayPos(new Vector3(1, -1, 0), new Vector3(1440, 2560, 0), 720f, 1280f, out px, out py);
        Assert.Equal(new[] { 1, 1 }, new[] { px, py });
        // The flat index is row times width plus column: 37 × 512 + 5 = 18949.
        Assert.Equal(37 * 512 + 5, MathScr.CoverArrayPosToPos(512, 512, 5, 37));

        Vector3[] diamond = { new Vector3(0, 10, 0), new Vector3(-20, 0, 0), new Vector3(0, -10, 0), new Vector3(20, 0, 0) };
        // The diamond has half-width 20 and half-height 10. (9, 4) gives 9/20 + 4/10 = 0.85,
        // inside; (15, 8) gives 0.75 + 0.8 = 1.55, outside.
        Assert.True(MathScr.IsInRect(diamond, new Vector3(9, 4, 0), 144f));
        Assert.False(MathScr.IsInRect(diamond, new Vector3(15, 8, 0), 144f));
        Vector3[] rect = { new Vector3(-10, 10, 0), new Vector3(10, 10, 0), new Vector3(10, -10, 0), new Vector3(-10, -10, 0) };
        Vector3[] cross;
        // A segment through the square crosses both sides, one from the centre leaves through the
        // top at (0, 10), and one wholly inside crosses nothing.
        Assert.Equal(2, MathScr.GetCrossPt(rect, new Vector3(-20, 0, 0), new Vector3(20, 0, 0), out cross));
        Assert.Equal(1, MathScr.GetCrossPt(rect, new Vector3(0, 0, 0), new Vector3(0, 30, 0), out cross));
        Assert.Equal(new Vector3(0, 10, 0), cross[0]);
        Assert.Equal(0, MathScr.GetCrossPt(rect, new Vector3(-5, 0, 0), new Vector3(5, 0, 0), out cross));
        // Only two points are pinned: the start value 10 at t = 0, and a quarter of it at t = 0.5.
        Assert.Equal(10f, MathScr.easeOutQuad(10f, 0f, 0f));
        Assert.Equal(2.5f, MathScr.easeOutQuad(10f, 0f, 0.5f));
        // Bytes are read little-endian: 34 12 gives 0x1234, and from offset 2, 78 56 34 12 gives
        // 0x12345678.
        byte[] bytes = { 0x34, 0x12, 0x78, 0x56, 0x34, 0x12 };
        Assert.Equal(0x1234, MathScr.ByteToUshort(bytes, 0));
        Assert.Equal(0x12345678, MathScr.ByteToInt(bytes, 2));

        // A record's type turns and mirrors its tile's four points onto the six vertices.
        Vector2[] tile = { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) };
        int[] order = new int[4];
        Vector2[] uv = new Vector2[6];
        MathScr.PareseRecordNumToIndex(1, ref order);
        MathScr.SetUVByIndex(tile, order, ref uv);
        // The six UVs form two triangles that share a diagonal: type 1 shares tile corners 1 and
        // 3, and type 4 shares corners 0 and 2.
        Assert.Equal(new[] { tile[1], tile[3], tile[2], tile[1], tile[0], tile[3] }, uv);
        MathScr.PareseRecordNumToIndex(4, ref order);
        MathScr.SetUVByIndex(tile, order, ref uv);
        Assert.Equal(new[] { tile[0], tile[2], tile[3], tile[0], tile[1], tile[2] }, uv);
    }

    /// <summary>
    /// Panel and open functions only append a tag to tCalls, so Calls() returns every call from C#
    /// as one space-separated string. user_info puts the player at cell (3, 40), and Main hands
    /// that table to GetTable.
    /// </summary>
    const string strLua = "tCalls = {} function Calls() return table.concat(tCalls, ' ') end" +
        " local function rec(s) tCalls[#tCalls + 1] = s end" +
        " panel_world = { setMapPos = function(x, y) rec('setMapPos:' .. x .. ',' .. y) end }" +
        " panel_main = { SendMapMove = function(x, y) rec('move:' .. x .. ',' .. y) end }" +
        " audio = { playworldbackmusic = function() end, playworldscenesound = function() end, playsound = function() end }" +
        " function openWildOpPanel(x, y, obj) rec('open:' .. x .. ',' .. y) end" +
        " function getMapBuildName(t) return 'res' .. t end" +
        " _GameData = { user_info = { id = 1001, name = 'me', x = 3, y = 40, national_flag = 1, alliance = { id = 0 } } }" +
        " function Main() GetTable('_GameData.user_info') end";

    /// <summary>
    /// BinaryWriter packs little-endian: ushorts as two bytes, and anything else is cast to int and
    /// written as four bytes; other types throw on that cast.
    /// </summary>
    static string B64(params object[] values)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        foreach (object v in values)
        {
            if (v is ushort)
                w.Write((ushort)v);
            else
                w.Write((int)v);
        }
        return Convert.ToBase64String(ms.ToArray());
    }

    /// <summary>A 2 × 2 piece map: config, cell records, scenery and pictures in the database.</summary>
    static GameManager EnterWorld()
    {
        GameManager gm = GameHost.Start(strLua);
        DBManager db = GameHost.Mager<DBManager>("DBManager");
        // WorldMap_UV holds two tiles, one per line, each made of four u,v corners; WorldMap_Size
        // is the 1440 by 2560 map.
        db.SetDBCtr(DBCtrlType.Type_Updata, "config", GameHost.Zip(
            "WorldMap_UV", "0,1;1,1;1,0;0,0\n0.5,1;1,1;1,0.5;0.5,0.5\n",
            "WorldMap_Size", B64(1440, 2560),
            "BuildObstacle", B64((ushort)3, (ushort)3),
            "BuildSize", B64((ushort)5, (ushort)42, 7)));
        List<object> records = new List<object>();
        // Four pieces of 180 records (5 × 36 cells); even pieces use tile 0 and odd pieces tile 1,
        // which the mesh UV asserts rely on.
        for (int p = 0; p < 4; p++)
            for (int k = 0; k < 180; k++)
                records.Add((ushort)(p % 2));
        MemoryStream ms = new MemoryStream();
        foreach (object r in records)
            ms.Write(new byte[] { (byte)(ushort)r, 0 });
        db.SetDBCtr(DBCtrlType.Type_Updata, "WorldMap0", GameHost.Zip("WorldMap0", Convert.ToBase64String(ms.ToArray())));
        db.SetDBCtr(DBCtrlType.Type_Updata, "WorldMapBuild", GameHost.Zip("WorldMapBuild", B64((ushort)6, (ushort)44, (ushort)100, (ushort)80, (ushort)1)));
        db.SetDBCtr(DBCtrlType.Type_Updata, "scene", BootTests.Bundle("1"));
        db.SetDBCtr(DBCtrlType.Type_Updata, "worldbuild", BootTests.Bundle("w1", "w4", "bg_flagpole", "mapbg_namebar", "mapbg_name2", "mapHP_Back", "mapHP_Tiao",
            "icon_function_map_enemy1", "icon_function_map_self1", "t1_lv2", "rss_rise_1"));
        gm.CreateMap("world");
        // 120 frames give the world load time to finish before tests read the scene.
        GameHost.Frames(120);
        return gm;
    }

    [Fact]
    public void EnteringTheWorldPlacesPiecesAndBuildings()
    {
        GameManager gm = EnterWorld();
        Transform pieces = gm.GUIRoot.transform.Find("Canvas/WorldMap/Map/MapTrans");
        // The player's city (3, 40) is in piece (0, 1); the window is the nine pieces around it.
        Assert.Equal(new Vector3(-360, -640, 0), pieces.Find("0_1").localPosition);
        // Pieces are 720 by 1280, placed at x = -360 + 720·px and y = 640 - 1280·py; (1, 2) gives
        // (360, -1920).
        Assert.Equal(new Vector3(360, -1920, 0), pieces.Find("1_2").localPosition);
        Assert.NotNull(pieces.Find("-1_0"));
        // Piece 1 (1_0) takes tile 1 of WorldMap_UV for every cell.
        Mesh mesh = pieces.Find("1_0/Plane").GetComponent<MeshFilter>().mesh;
        // 180 cells × 6 vertices = 1080.
        Assert.Equal(1080, mesh.vertexCount);
        // Odd piece 1 starts with tile 1's first corner (0.5, 1), and even piece 0 with tile 0's
        // (0, 1).
        Assert.Equal(new Vector2(0.5f, 1f), mesh.uv[0]);
        Assert.Equal(new Vector2(0f, 1f), pieces.Find("0_0/Plane").GetComponent<MeshFilter>().mesh.uv[0]);
        // The camera centres on the city cell, and Lua is told the same cell through setMapPos.
        Assert.Equal(MathScr.CacluateVectorByBuild(3, 40, 144f, 71.111115f, vOrignal), gm.SceneCamera.transform.localPosition);
        Assert.Contains("setMapPos:3,40", (string)Util.CallGlobalMethod("Calls")[0]);

        // listtype 1 is the player's own city at (3, 40); listtype 2 is an unowned field at (5,
        // 42).
        GameHost.Lua("_GameData.grid_info = {" +
            " a = { listtype = 1, x = 3, y = 40, name = 'me', owner = 1001, level = 5, flag = 1, city_status = 0, fighting = false, captives = {} }," +
            " b = { listtype = 2, x = 5, y = 42, name = 'field', owner = 0, level = 2, res_type = 1, status = 0 } }" +
            " GetTable('_GameData.grid_info')");
        GameHost.Mager<MapManager>("MapManager").RefreshBuildData();
        GameHost.Frames(60);
        Transform build = gm.GUIRoot.transform.Find("Canvas/WorldMap/Map/Build");
        // Object names carry the kind, the flat index and the cell: 40 × 512 + 3 = 20483 and 42 ×
        // 512 + 5 = 21509.
        Transform city = build.Find("city_20483_3_40");
        Transform res = build.Find("res_21509_5_42");
        Assert.True(city.gameObject.activeSelf);
        // Both buildings sit 80 units above their cell centre and 10 nearer on z.
        Assert.Equal(MathScr.CacluateVectorByBuild(3, 40, 144f, 71.111115f, vOrignal) + new Vector3(0, 80, -10), city.localPosition);
        Assert.Equal(MathScr.CacluateVectorByBuild(5, 42, 144f, 71.111115f, vOrignal) + new Vector3(0, 80, -10), res.localPosition);
        Assert.Equal("t1_lv2", city.Find("Build").GetComponent<Image>().sprite.name);
        Assert.Equal("rss_rise_1", res.Find("Build").GetComponent<Image>().sprite.name);
        Assert.Equal("me", gm.GUIRoot.transform.Find("Canvas/WorldMap/Map/board").GetChild(0).Find("player/name").GetComponent<TextMesh>().text);

        // Territory from the last row of a piece goes on into the piece below: its cells 1, 2 and 7.
        GameHost.Lua("_GameData.grid_info.c = { listtype = 4, x = 2, y = 35, name = 'l', base_type = 1, invade = 0, landalliance = { alliance_id = 9, logo = 3 } }" +
            " GetTable('_GameData.grid_info')");
        MapManager map = GameHost.Mager<MapManager>("MapManager");
        map.RefreshBuildData();
        GameHost.Frames(60);
        map.SetShowLand();
        Color[] colors = pieces.Find("0_1/Plane").GetComponent<MeshFilter>().mesh.colors;
        // Cells 1, 2 and 7 of piece (0, 1) begin at vertex 6, 12 and 42 (six vertices per cell).
        Assert.Equal(new[] { Color.white, Color.white, Color.white }, new[] { colors[6], colors[12], colors[42] });
        // Cell (2, 35) of piece (0, 0) is index 35 × 5 + 2 = 177, so its first vertex is 1062.
        Assert.Equal(Color.white, pieces.Find("0_0/Plane").GetComponent<MeshFilter>().mesh.colors[(35 * 5 + 2) * 6]);
    }

    /// <summary>
    /// The player's city, kept in every batch so that only the added tiles change between calls.
    /// </summary>
    const string strGrid = " a = { listtype = 1, x = 3, y = 40, name = 'me', owner = 1001, level = 5, flag = 1, city_status = 0, fighting = false, captives = {} },";

    /// <summary>
    /// Replaces grid_info with the city plus strTiles, refreshes, runs 60 frames and returns the
    /// container of building objects.
    /// </summary>
    static Transform ShowTiles(GameManager gm, string strTiles)
    {
        GameHost.Lua("_GameData.grid_info = {" + strGrid + strTiles + " } GetTable('_GameData.grid_info')");
        GameHost.Mager<MapManager>("MapManager").RefreshBuildData();
        GameHost.Frames(60);
        return gm.GUIRoot.transform.Find("Canvas/WorldMap/Map/Build");
    }

    [Fact]
    public void PanningAcrossAPieceBorderMovesTheWindow()
    {
        GameManager gm = EnterWorld();
        Transform pieces = gm.GUIRoot.transform.Find("Canvas/WorldMap/Map/MapTrans");
        MapManager map = GameHost.Mager<MapManager>("MapManager");
        // Moving right and up shifts the window: column -1 drops out, and row -1 appears at y =
        // 640 + 1280 = 1920.
        map.SetMapPos(new Vector3(300, 600, 0));
        Assert.Null(pieces.Find("-1_0"));
        Assert.Equal(new Vector3(1080, 1920, 0), pieces.Find("2_-1").localPosition);
        Assert.Equal(new Vector3(360, 640, 0), pieces.Find("1_0").localPosition);
        int nX, nY;
        MathScr.CacluateBuildPos(new Vector3(300, 600, 0), vOrignal, 144f, 71.111115f, out nX, out nY);
        // The last call Lua receives is setMapPos with the cell under the new position.
        Assert.EndsWith("setMapPos:" + nX + "," + nY, (string)Util.CallGlobalMethod("Calls")[0]);
        // The home arrow points back at the city, with its distance in cells of 144.
        GameHost.Frames(2);
        Transform arow = gm.GUIRoot.transform.Find("Canvas1/GuiCamera1/Arow");
        Assert.True(arow.gameObject.activeSelf);
        float fDis = Vector3.Distance(new Vector3(300, 600, 0), MathScr.CacluateVectorByBuild(3, 40, 144f, 71.111115f, vOrignal));
        // The label is the distance divided by 144, truncated to an integer, followed by " KM".
        Assert.Equal((int)(fDis / 144f) + " KM", arow.Find("Image/obj/Text").GetComponent<Text>().text);
        // The view is kept inside the map: 1440 wide at scale 1 leaves x from -360 to 360.
        map.SetMapPos(new Vector3(5000, 0, 0));
        Assert.Equal(360f, gm.SceneCamera.transform.localPosition.x);
        // GoHome moves back to the city over the following frames and rebuilds the original
        // window.
        map.GoHome();
        GameHost.Frames(40);
        Assert.Equal(MathScr.CacluateVectorByBuild(3, 40, 144f, 71.111115f, vOrignal), gm.SceneCamera.transform.localPosition);
        Assert.NotNull(pieces.Find("-1_0"));
        GameHost.Frames(2);
        // At home the arrow is hidden again.
        Assert.False(arow.gameObject.activeSelf);
        // A swipe flings the view on for a while, slowing down.
        map.SetLerpMove(new Vector3(100, 0, 0), new Vector3(100, 0, 0));
        float fStart = gm.SceneCamera.transform.localPosition.x;
        GameHost.Frames(10);
        float fTen = gm.SceneCamera.transform.localPosition.x;
        GameHost.Frames(10);
        // The view moves right in the first ten frames and covers less ground in the second ten.
        Assert.True(fTen > fStart && gm.SceneCamera.transform.localPosition.x - fTen < fTen - fStart);
    }

    [Fact]
    public void FromTheWorldToTheCityAndBack()
    {
        GameManager gm = EnterWorld();
        Transform world = gm.GUIRoot.transform.Find("Canvas/WorldMap");
        Transform city = gm.GUIRoot.transform.Find("Canvas/CityMap");
        Assert.True(world.gameObject.activeSelf);
        // CreateCity swaps the visible map: WorldMap is hidden and CityMap shown.
        gm.CreateCity();
        GameHost.Frames(40);
        Assert.False(world.gameObject.activeSelf);
        Assert.True(city.gameObject.activeSelf);
        Assert.True(GameHost.Mager<CityManager>("CityManager").IsCreateCity);
        // The link is set before CreateMap so that the world reopens at (2, 50) instead of the
        // city.
        GameHost.Mager<MapManager>("MapManager").SetLinkPos(2, 50);
        gm.CreateMap("world");
        // 150 frames cover the load and the cover fade.
        GameHost.Frames(150);
        Assert.True(world.gameObject.activeSelf);
        Assert.False(city.gameObject.activeSelf);
        // The link target is gone to once the cover has faded.
        Assert.Equal(MathScr.CacluateVectorByBuild(2, 50, 144f, 71.111115f, vOrignal), gm.SceneCamera.transform.localPosition);
    }

    [Fact]
    public void ClicksOnABuildingAndOnTheGroundReachLuaWithTheirCell()
    {
        GameManager gm = EnterWorld();
        Transform build = ShowTiles(gm, "");
        MapManager map = GameHost.Mager<MapManager>("MapManager");
        // A tap on the city's Build child reaches openWildOpPanel with the city's cell.
        map.BuildCallBack(build.Find("city_20483_3_40/Build").gameObject, Vector3.zero);
        GameHost.Frames(15);
        Assert.EndsWith("open:3,40", (string)Util.CallGlobalMethod("Calls")[0]);

        // Taps 20 right and 5 up from each cell centre, including the map's last cell (9, 71),
        // must still resolve to that cell.
        foreach (int[] cell in new int[][] { new[] { 4, 44 }, new[] { 0, 37 }, new[] { 9, 71 } })
        {
            Vector3 vPt = MathScr.CacluateVectorByBuild(cell[0], cell[1], 144f, 71.111115f, vOrignal) + new Vector3(20, 5, 0);
            int px, py;
            // The piece is looked up from the cell centre, not from the tapped point.
            MathScr.GetMapArrayPos(vPt - new Vector3(20, 5, 0), vOrignal, out px, out py);
            Transform piece = gm.GUIRoot.transform.Find("Canvas/WorldMap/Map/MapTrans/" + px + "_" + py);
            map.GroundCallBack(vPt, piece.localPosition, piece);
            GameHost.Frames(15);
            Assert.EndsWith("open:" + cell[0] + "," + cell[1], (string)Util.CallGlobalMethod("Calls")[0]);
        }
        // A tap on the window's piece below the map's last row is ignored.
        Transform below = gm.GUIRoot.transform.Find("Canvas/WorldMap/Map/MapTrans/0_2");
        // Row 80 lies past the 72 rows of two piece rows, so the log must still end with the
        // previous open.
        map.GroundCallBack(MathScr.CacluateVectorByBuild(2, 80, 144f, 71.111115f, vOrignal), below.localPosition, below);
        GameHost.Frames(15);
        Assert.EndsWith("open:9,71", (string)Util.CallGlobalMethod("Calls")[0]);
    }

    [Fact]
    public void CheckDataRecyclesATileTheServerNoLongerReports()
    {
        GameManager gm = EnterWorld();
        CacheManager cache = GameHost.Mager<CacheManager>("CacheManager");
        Transform build = ShowTiles(gm, " b = { listtype = 2, x = 5, y = 42, name = 'f', owner = 0, level = 2, res_type = 1, status = 0," +
            " alliance = { id = 7, abbr = 'AB' }, landalliance = { abbr = 'LA', alliance_id = 9, name = 'n', logo = 3 } }");
        // Keeps the cache entry of (5, 42) so that its reuse can be checked later.
        MapBaseCacheData old = cache.GetServerDataList().Find(d => d.nX == 5 && d.nY == 42);
        Assert.NotNull(build.Find("res_21509_5_42"));

        // (5, 42) lies inside the new batch's box (3..7, 40..44) and is not in it.
        build = ShowTiles(gm, " c = { listtype = 2, x = 7, y = 44, name = 'g', owner = 0, level = 2, res_type = 1, status = 0 }");
        // The tile is dropped from both the cache and the scene.
        Assert.Null(cache.GetServerDataList().Find(d => d.nX == 5 && d.nY == 42));
        Assert.Null(build.Find("res_21509_5_42"));
        // 44 × 512 + 7 = 22535.
        Assert.NotNull(build.Find("res_" + (44 * 512 + 7) + "_7_44"));

        ShowTiles(gm, " c = { listtype = 2, x = 7, y = 44, name = 'g', owner = 0, level = 2, res_type = 1, status = 0 }," +
            " d = { listtype = 2, x = 6, y = 41, name = 'h', owner = 0, level = 3, res_type = 1, status = 0 }");
        // The new tile (6, 41) takes the very entry that (5, 42) had used.
        Assert.Same(old, cache.GetServerDataList().Find(d => d.nX == 6 && d.nY == 41));
        // The reused entry keeps nothing of the alliance and camp of the tile it came from.
        Assert.Equal(new object[] { "", 0, "", 0, "", 0 }, new object[] { old.abbr, old.nGuildID, old.strLandabbr, old.nLandGuildID, old.strLandGuideName, old.nLandColor });
        // Clears the cache so that later tests start without these tiles.
        cache.RemoveDataByPos(6, 41);
        cache.ClearCurMapData();
    }
}
