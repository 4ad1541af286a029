/*
 * Feeds march tables from Lua into the map and checks the lines under GameManager's LineRoot and
 * the march objects under TopLayerTrans. Marches on the same route share one LineAnima, whose type
 * and colour depend on whose marches it holds. Each moving march gets an object named march_ plus
 * its id, which slides along its route as time passes.
 */
using System;
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MarchTests
{
    /// <summary>
    /// M builds one march entry, with march_type set to 1 and march_bindid set to 0 when they are
    /// left out.
    /// </summary>
    const string strLua = "_GameData = { user_info = { id = 1001, name = 'me', alliance = { id = 7 } } } function Main() GetTable('_GameData.user_info') end" +
        " function M(id, sx, sy, dx, dy, s, e, owner, ally, mtype, bind) return { march_id = id, src_x = sx, src_y = sy, dst_x = dx, dst_y = dy," +
        " prog_start = s, prog_end = e, owner = owner, alliance = { id = ally }, march_type = mtype or 1, occupy_type = 0, march_bindid = bind or 0 } end";

    static void Feed(string strMarches)
    {
        // Each feed replaces the whole march list, so any march left out of the string is removed.
        GameHost.Lua("_GameData.march_list_info = { " + strMarches + " } GetTable('_GameData.march_list_info')");
    }

    static LineAnima Line(GameManager gm, int nIndex)
    {
        return gm.LineRoot.GetChild(nIndex).GetComponent<LineAnima>();
    }

    [Fact]
    public void MarchesFromLuaShareLinesMoveAndAreReused()
    {
        GameManager gm = GameHost.Start(strLua);
        gm.SetSystemTime(100000, 0);
        // Marches 1 and 2 share the route from (1,2) to (3,8), so with marches 3 and 4 there are
        // three routes; march 5 ended at 95000, before the clock's 100000, so it gets no object.
        Feed("M(1, 1, 2, 3, 8, 100000, 110000, 1001, 0), M(2, 1, 2, 3, 8, 100000, 120000, 2000, 7)," +
            " M(3, 2, 4, 1, 10, 100000, 110000, 2000, 7), M(4, 4, 2, 2, 6, 100000, 110000, 3000, 9), M(5, 3, 3, 5, 5, 90000, 95000, 1001, 0)");
        Transform top = gm.TopLayerTrans;
        Assert.Equal(3, gm.LineRoot.childCount);
        Assert.Equal(4, top.childCount);
        Assert.Null(top.Find("march_5"));
        LineAnima lineA = null;
        for (int i = 0; i < 3; i++)
        {
            LineAnima line = Line(gm, i);
            if (line.GetMarchDataByBindid(1) != null)
            {
                lineA = line;
                Assert.NotNull(line.GetMarchDataByBindid(2));
                Assert.Equal((int)LineType.LinType_Mine, line.nLineType);
                // The shared line holds the player's march 1 and is typed Mine and drawn green.
                Assert.Equal(Color.green, line.GetComponent<Image>().color);
            }
            if (line.GetMarchDataByBindid(3) != null)
                Assert.Equal((int)LineType.LinType_Own, line.nLineType);
            if (line.GetMarchDataByBindid(4) != null)
                Assert.Equal((int)LineType.LinType_Enemy, line.nLineType);
        }

        // Half of march 1's time: its object is halfway along the line.
        GameHost.Frames(300);
        Vector3 vSrc = MathScr.CacluateVectorByBuild(1, 2, 144f, 71.111115f, Vector3.zero);
        Vector3 vDest = MathScr.CacluateVectorByBuild(3, 8, 144f, 71.111115f, Vector3.zero);
        Assert.Equal((vSrc + vDest) * 0.5f, top.Find("march_1").localPosition);
        // March 2 lasts 20000 against march 1's 10000, so the same elapsed time puts it a quarter
        // of the way along.
        Assert.Equal(vSrc + (vDest - vSrc) * 0.25f, top.Find("march_2").localPosition);

        // The player's own march 1 turns back: its WarData takes the new times, and no line is drawn.
        Feed("M(2, 1, 2, 3, 8, 100000, 120000, 2000, 7), M(3, 2, 4, 1, 10, 100000, 110000, 2000, 7), M(6, 3, 8, 1, 2, 105000, 115000, 1001, 0, 2, 1)");
        GameHost.Frames(1);
        // Marches 1 and 4 are gone, so only the routes of marches 2 and 3 keep lines; lineA is the
        // same object as before, now without march 1.
        Assert.Equal(2, gm.LineRoot.childCount);
        Assert.True(lineA != null);
        Assert.Null(lineA.GetMarchDataByBindid(1));
        Assert.NotNull(lineA.GetMarchDataByBindid(2));
        Assert.Null(top.Find("march_1"));
        Assert.Null(top.Find("march_4"));
        Assert.Null(top.Find("march_6"));
        // War data is looked up by bind id 1, which march 6 carries.
        WarData war = GameHost.Mager<WarManager>("WarManager").GetWarData(1);
        Assert.False(war.bBattle);
        Assert.Equal(115000L, war.CurData.EndTime);
        Assert.Equal(3, war.CurData.nSrcX);

        // When every march has arrived, its line goes too.
        GameHost.Frames(60 * 16);
        // Sixteen more seconds take the clock past the last end time, 120000, so no line or object
        // remains.
        Assert.Equal(0, gm.LineRoot.childCount);
        Assert.Equal(0, top.childCount);

        // Two marches on one route, added one after another, share one line.
        MarchManager marches = GameHost.Mager<MarchManager>("MarchManager");
        foreach (int nID in new[] { 7, 8 })
            marches.AddMarch(new WarMarchData { nBindID = nID, nSrcX = 1, nSrcY = 2, nDestX = 3, nDestY = 8, EndTime = 200000 });
        Assert.Equal(1, gm.LineRoot.childCount);
    }
}
