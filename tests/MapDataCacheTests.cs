/*
 * Checks that each world tile record stores SetData's arguments in parameter order and returns
 * them through its getters, with levels kept as strings and flags, statuses and type codes as
 * ushorts.
 */
using System.Collections;
using Xunit;

public class MapDataCacheTests
{
    [Fact]
    public void TileTypesTakeServerValuesInSetDataOrder()
    {
        Hashtable captives = new Hashtable { { "1", "hero" } };
        WorldTownData town = new WorldTownData();
        // The arguments are owner id, level, flag, city status, fighting, and a table whose "list"
        // entry holds the captives.
        town.SetData(1001L, 5, 3, 2, true, new Hashtable { { "list", captives } });
        Assert.Equal(WorldBuildType.Type_City, town.BuildType);
        Assert.Equal(1001L, town.GetOwnID());
        Assert.Equal("5", town.strLV);
        Assert.Equal((ushort)3, town.GetFlag());
        Assert.Equal((ushort)2, town.GetCityStatus());
        Assert.True(town.bFighting);
        // The captive table is kept by reference, not copied.
        Assert.Same(captives, town.GetCaptive());
        // A later table without "list" drops the earlier captives.
        town.SetData(1001L, 5, 3, 2, false, new Hashtable());
        Assert.Null(town.GetCaptive());

        WorldResData res = new WorldResData();
        res.SetData(7L, "2", 0, 1);
        Assert.Equal(7L, res.GetOwnID());
        Assert.Equal("2", res.strLV);
        // Resource type 0 reads back as ResType.None.
        Assert.Equal(ResType.None, res.GetResType());
        Assert.Equal((ushort)1, res.GetCityStatus());

        WorldFortData fort = new WorldFortData();
        fort.SetData(8L, 4);
        Assert.Equal(8L, fort.GetOwnID());
        Assert.Equal((ushort)4, fort.GetDataType());

        WorldLandData land = new WorldLandData();
        land.SetData(6, 900L);
        Assert.Equal((ushort)6, land.GetDataType());
        Assert.Equal(900L, land.GetInvade());

        WorldRebelData rebel = new WorldRebelData();
        // The rebel arguments are current hp, max hp, and then config id.
        rebel.SetData(40L, 100L, 12, 1);
        Assert.Equal(40L, rebel.GetCurHp());
        Assert.Equal(100L, rebel.GetMaxHp());
        Assert.Equal((ushort)12, rebel.GetCfgID());
        Assert.Equal(WorldBuildType.Type_Rebel, rebel.BuildType);
    }
}
