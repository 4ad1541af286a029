/*
 * Caches world-map tile records keyed by tile position and recycles them through one pool per
 * building type. AddWorldMapData turns one server hashtable into a cached record, reusing a pooled
 * record of the right type, and appends it to a per-batch list. CheckData then drops cached tiles
 * that lie inside the batch's coordinate box but were not sent, merges in cached tiles around a
 * view centre, and sorts the batch by position. Three delegate tables, indexed by building type,
 * pick the allocate, fill and pool-return routines, which hand the record being worked on to each
 * other through the shared WorldBaseData field. Awake must run before any other member, since it
 * creates every collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CacheManager : Base
{

    /// <summary>
    /// Each handled building type has one of each of these three delegates, registered in Awake:
    /// the AllocFun routine leaves a record in WorldBaseData, the MapFun routine fills it from the
    /// hashtable, and the CollectFun routine puts a record back in its pool.
    /// </summary>
    private delegate void NewMapData();
    private delegate void AddMapData(Hashtable hash);
    private delegate void CollectData(MapBaseCacheData data);

    /// <summary>
    /// Maps tile position to cached record; AddWorldMapData keys it by y * 512 + x, while
    /// GetDataList and RemoveDataByPos look keys up through MathScr.CoverArrayPosToPos.
    /// </summary>
    private Dictionary<int, MapBaseCacheData> MapCacheData;
    private List<int> MapPosList;
    /// <summary>
    /// Free lists of released records, one per building type. A record enters through a Collect
    /// method and leaves through a New method, so its old field values persist until
    /// AddWorldMapData overwrites them.
    /// </summary>
    private List<MapBaseCacheData> TownCollect;
    private List<MapBaseCacheData> ResCollect;
    private List<MapBaseCacheData> FortCollect;
    private List<MapBaseCacheData> LandCollect;
    private List<MapBaseCacheData> RebelCollect;

    private Dictionary<WorldBuildType, CollectData> CollectFun;
    private Dictionary<WorldBuildType, AddMapData> MapFun;
    private Dictionary<WorldBuildType, NewMapData> AllocFun;

    /// <summary>
    /// Scratch coordinates for the tile being added, clamped into the map array.
    /// </summary>
    private ushort nX;
    private ushort nY;

    /// <summary>
    /// Bounds of the view window last computed by GetDataList.
    /// </summary>
    private int nMinX;
    private int nMaxX;
    private int nMinY;
    private int nMaxY;

    /// <summary>
    /// Scratch key shared by AddWorldMapData and GetDataList; RemoveDataByPos declares its own.
    /// </summary>
    private int nPos;
    private int nMapX;
    private int nMapY;

    /// <summary>
    /// The record currently being worked on: GetData and the New methods set it, the AddWorld
    /// methods write into it, and AddWorldMapData returns it.
    /// </summary>
    private MapBaseCacheData WorldBaseData;
    /// <summary>
    /// RefreshList is refilled by GetDataList; NewDataFormServer holds this batch's records and,
    /// after CheckData, the display set; DelList gathers keys to drop, because MapCacheData cannot
    /// be changed while it is being enumerated.
    /// </summary>
    private List<MapBaseCacheData> RefreshList;
    private List<MapBaseCacheData> NewDataFormServer;
    private List<int> DelList;

    void Awake()
    {
        DelList = new List<int>();
        RefreshList = new List<MapBaseCacheData>();
        NewDataFormServer = new List<MapBaseCacheData>();
        MapCacheData = new Dictionary<int, MapBaseCacheData>();
        MapPosList = new List<int>();
        MapPosList.Sort(ComparePos);

        MapFun = new Dictionary<WorldBuildType, AddMapData>();
        MapFun.Add(WorldBuildType.Type_City, AddWorldCity);
        MapFun.Add(WorldBuildType.Type_Res, AddWorldRes);
        MapFun.Add(WorldBuildType.Type_Fort, AddWorldFort);
        MapFun.Add(WorldBuildType.Type_Land, AddWorldLand);
        MapFun.Add(WorldBuildType.Type_Rebel, AddWorldRebel);

        TownCollect = new List<MapBaseCacheData>();
        ResCollect = new List<MapBaseCacheData>();
        FortCollect = new List<MapBaseCacheData>();
        LandCollect = new List<MapBaseCacheData>();
        RebelCollect = new List<MapBaseCacheData>();

        CollectFun = new Dictionary<WorldBuildType, CollectData>();
        CollectFun.Add(WorldBuildType.Type_City, CollectTownData);
        CollectFun.Add(WorldBuildType.Type_Res, CollectResData);
        CollectFun.Add(WorldBuildType.Type_Fort, CollectFortData);
        CollectFun.Add(WorldBuildType.Type_Land, CollectLandData);
        CollectFun.Add(WorldBuildType.Type_Rebel, CollectRebelData);

        AllocFun = new Dictionary<WorldBuildType, NewMapData>();
        AllocFun.Add(WorldBuildType.Type_City, NewTownData);
        AllocFun.Add(WorldBuildType.Type_Res, NewResData);
        AllocFun.Add(WorldBuildType.Type_Fort, NewFortData);
        AllocFun.Add(WorldBuildType.Type_Land, NewLandData);
        AllocFun.Add(WorldBuildType.Type_Rebel, NewRebelData);
    }
    #region 服务器数据
    /// <summary>
    /// Returns null for a type with no handler, or when no record could be allocated. A missing x
    /// or y reads as 0, because the Hashtable indexer gives null and Convert.ToUInt16(null) is 0,
    /// while a negative value throws. Values past the array edge clamp to its last index: x = 700
    /// with nMaxArrayX = 512 becomes 511.
    /// </summary>
    public MapBaseCacheData AddWorldMapData(Hashtable hash, WorldBuildType nType)
    {
        // Only the five handled types continue, and each of them has an entry in all three
        // delegate tables.
        switch (nType)
        {
            case WorldBuildType.Type_City:
                break;
            case WorldBuildType.Type_Res:
                break;
            case WorldBuildType.Type_Fort:
                break;
            case WorldBuildType.Type_Land:
                break;
            case WorldBuildType.Type_Rebel:
                break;
            default:
                return null;
        }
        nY = Convert.ToUInt16(hash["y"]);
        nX = Convert.ToUInt16(hash["x"]);
        nX = nX > mapManager.nMaxArrayX- 1 ? (ushort)(mapManager.nMaxArrayX - 1): nX ;
        nY = nY > mapManager.nMaxArrayY - 1 ? (ushort)(mapManager.nMaxArrayY - 1) : nY;
        // Example: x = 3, y = 2 gives the key 2 * 512 + 3 = 1027.
        nPos = nY * 512 + nX;        
        MathScr.CoverArrayPosToPos(mapManager.nMaxArrayX, mapManager.nMaxArrayY, nX, nY);
        // GetData must run first, because it sets WorldBaseData, which every write below goes
        // through.
        if (GetData(nPos, nType) == false)
            return null;
        WorldBaseData.nX = nX;
        WorldBaseData.nY = nY;
        WorldBaseData.nArrayPos = nPos;
        WorldBaseData.vPos = MathScr.CacluateVectorByBuild(nX, nY, 144.0f, 71.111115f, mapManager.vOrignalPos);
        // The map cell is computed from the point before the 80-unit lift on the next line.
        MathScr.GetMapArrayPos(WorldBaseData.vPos, mapManager.vOrignalPos, out nMapX, out nMapY);
        WorldBaseData.vPos.y = WorldBaseData.vPos.y + 80.0f;
        // Row-major index into the map grid: nMapX = 4, nMapY = 2 with nMaxMapX = 100 gives 204.
        WorldBaseData.nMapPos = nMapY * mapManager.nMaxMapX + nMapX;
        // If the name key is absent, strName ends up null.
        WorldBaseData.strName = (string)hash["name"];
        // Entries are reused, so the alliance and camp values are reset here or an earlier tile's
        // values would remain.
        WorldBaseData.abbr = string.Empty;
        WorldBaseData.nGuildID = 0;
        WorldBaseData.strLandabbr = string.Empty;
        WorldBaseData.nLandGuildID = 0;
        WorldBaseData.strLandGuideName = string.Empty;
        WorldBaseData.nLandColor = 0;
        if (hash.ContainsKey("alliance"))
        {
            // The value must be a Hashtable, since otherwise the as-cast yields null and
            // ContainsKey throws. Its own keys are optional and default to empty and 0.
            Hashtable alliance = hash["alliance"] as Hashtable;
            WorldBaseData.abbr = string.Empty;
            WorldBaseData.nGuildID = 0;
            if (alliance.ContainsKey("abbr"))
                WorldBaseData.abbr = (string)alliance["abbr"];
            if (alliance.ContainsKey("id"))
                WorldBaseData.nGuildID = Convert.ToInt32(alliance["id"]);
        }
        if (hash.ContainsKey("landalliance"))
        {
            //行营处理
            Hashtable landhash = hash["landalliance"] as Hashtable;
            // Each key here is optional; when one is absent, the default set above remains.
            if (landhash.ContainsKey("abbr"))
                WorldBaseData.strLandabbr = (string)landhash["abbr"];
            if (landhash.ContainsKey("alliance_id"))
                WorldBaseData.nLandGuildID = Convert.ToInt32(landhash["alliance_id"]);
            if(landhash.ContainsKey("name"))
                WorldBaseData.strLandGuideName = Convert.ToString(landhash["name"]);
            if(landhash.ContainsKey("logo"))
                WorldBaseData.nLandColor = Convert.ToInt32(landhash["logo"]);
        }
        // The type-specific fields are written last. This lookup cannot miss, because the switch
        // above has already rejected every other type.
        MapFun[nType].Invoke(hash);
        // Appended on every call, so a tile sent twice in one batch appears twice until
        // ClearDataListFormServer runs.
        NewDataFormServer.Add(WorldBaseData);
        return WorldBaseData;
    }
    #endregion

    #region 地图数据
    /// <summary>
    /// Collects cached records in a 21-column by 31-row window around the centre (x ± 10, y ± 15),
    /// at most 651 cells, in row order. The same RefreshList instance is cleared and returned each
    /// time, so a result the caller kept changes on the next call.
    /// </summary>
    public List<MapBaseCacheData> GetDataList(int nCenterX, int nCenterY)
    {
        RefreshList.Clear();
        nMinX = nCenterX - 10;
        nMaxX = nCenterX + 10;
        nMinY = nCenterY - 15;
        nMaxY = nCenterY + 15;
        for (int y = nMinY; y <= nMaxY; y++)
        {
            for (int x = nMinX; x <= nMaxX; x++)
            {
                nPos = MathScr.CoverArrayPosToPos(mapManager.nMaxArrayX, mapManager.nMaxArrayY, x, y);
                if (MapCacheData.ContainsKey(nPos))
                    RefreshList.Add(MapCacheData[nPos]);
            }
        }
        return RefreshList;
    }

    /// <summary>
    /// Returns the list left by the last GetDataList or CheckData, without recomputing it.
    /// </summary>
    public List<MapBaseCacheData> GetLocalRefreshList()
    {
        return RefreshList;
    }

    /// <summary>
    /// The record goes back to its type's pool before it leaves the cache, so a later GetData can
    /// reuse it.
    /// </summary>
    public void RemoveDataByPos(int nPosX, int nPosY)
    {
        int nPos = MathScr.CoverArrayPosToPos(mapManager.nMaxArrayX, mapManager.nMaxArrayY, nPosX, nPosY);
        if (MapCacheData.ContainsKey(nPos))
        {
            CollectFun[MapCacheData[nPos].BuildType].Invoke(MapCacheData[nPos]);
            MapCacheData.Remove(nPos);
        }
    }

    /// <summary>
    /// Starts a new batch. Call it before the next round of AddWorldMapData, or CheckData will
    /// count earlier tiles as part of the batch.
    /// </summary>
    public void ClearDataListFormServer()
    {
        NewDataFormServer.Clear();
    }

    /// <summary>
    /// Treats the batch as the full contents of its bounding box and releases cached tiles inside
    /// that box which the batch lacks. Batch tiles (5,7) and (9,3) give a box of x 5..9 and y 3..7,
    /// so a cached (6,4) not in the batch is removed while (12,4) stays. With an empty batch the
    /// minimum starts above the maximum and nothing is removed. Afterwards the batch list holds the
    /// batch plus the cached window around (nMoveX, nMoveY), sorted by nArrayPos.
    /// </summary>
    public void CheckData(int nMoveX, int nMoveY)
    {
        // These locals hide the fields of the same names; the fields are written by the
        // GetDataList call below.
        int nMinX = mapManager.nMaxArrayX;
        int nMaxX = 0;
        int nMinY = mapManager.nMaxArrayY;
        int nMaxY = 0;
        for (int i = 0; i < NewDataFormServer.Count; i++)
        {
            if (NewDataFormServer[i].nX < nMinX)
                nMinX = NewDataFormServer[i].nX;
            if (NewDataFormServer[i].nX > nMaxX)
                nMaxX = NewDataFormServer[i].nX;
            if (NewDataFormServer[i].nY < nMinY)
                nMinY = NewDataFormServer[i].nY;
            if (NewDataFormServer[i].nY > nMaxY)
                nMaxY = NewDataFormServer[i].nY;
        }
        // Keys are gathered first and removed in a second loop, because removing from a Dictionary
        // during foreach throws.
        DelList.Clear();
        foreach (KeyValuePair<int, MapBaseCacheData> refr in MapCacheData)
        {
            MapBaseCacheData data = refr.Value;
            if (data.nX >= nMinX && data.nX <= nMaxX && data.nY >= nMinY && data.nY <= nMaxY)
            {
                // Matching is by nArrayPos through a linear scan, so this pass costs the cache
                // size times the batch size.
                if (IsInDataList(data.nArrayPos) == false)
                {
                    DelList.Add(refr.Key);
                }
            }
        }

        for (int i = 0; i < DelList.Count; i++)
        {
            if (MapCacheData.ContainsKey(DelList[i]))
            {
                CollectFun[MapCacheData[DelList[i]].BuildType].Invoke(MapCacheData[DelList[i]]);
                MapCacheData.Remove(DelList[i]);
            }
        }
        DelList.Clear();
        // Refreshes RefreshList for the new centre; window records not already in the batch are
        // appended, so the caller gets one combined list.
        GetDataList(nMoveX, nMoveY);

        for (int i = 0; i < RefreshList.Count; i++)
        {
            if (IsInDataList(RefreshList[i].nArrayPos) == false)
            {
                NewDataFormServer.Add((RefreshList[i]));
            }
        }
        // Sorts by ascending nArrayPos. Equal keys compare as 0, and List.Sort is not stable, so
        // their relative order is unspecified.
        NewDataFormServer.Sort((MapBaseCacheData data1, MapBaseCacheData data2) =>
        {
            if(data1.nArrayPos > data2.nArrayPos)
            {
                return 1;
            }else
                if(data1.nArrayPos == data2.nArrayPos)
            {
                return 0;
            }
            return -1;
        });
    }

    void CheckCacheSize()
    {
        if(MapCacheData.Count > 3600)
        {
        }
    }

    /// <summary>
    /// Linear search of RefreshList that returns the index of the first record at nPos, or -1.
    /// </summary>
    int IsInLocalRefrshList(int nPos)
    {
        for (int i = 0; i < RefreshList.Count; i++)
        {
            if (RefreshList[i].nArrayPos == nPos)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// After CheckData this is the sorted display set. It is the live list, not a copy.
    /// </summary>
    public List<MapBaseCacheData> GetServerDataList()
    {
        return NewDataFormServer;
    }
    //生成到屏幕的数据中

    bool IsInDataList(int nPos)
    {
        // Linear scan of the current batch by nArrayPos.
        for(int i =0;i< NewDataFormServer.Count;i++)
        {
            if (NewDataFormServer[i].nArrayPos == nPos)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Releases every cached record to its pool, then empties the cache, so the pools survive for
    /// reuse; the batch list is left untouched.
    /// </summary>
    public void ClearCurMapData()
    {
        foreach (KeyValuePair<int, MapBaseCacheData> map in MapCacheData)
        {
            CollectFun[map.Value.BuildType].Invoke(map.Value);
        }
        MapCacheData.Clear();
        MapPosList.Clear();
        RefreshList.Clear();
        WorldBaseData = null;
    }

    /// <summary>
    /// Drops the cache and the town, resource, fort and land pools outright, without pooling
    /// anything; OnDestroy calls it.
    /// </summary>
    void ReMoveAllData()
    {
        MapCacheData.Clear();
        MapPosList.Clear();
        RefreshList.Clear();
        TownCollect.Clear();
        ResCollect.Clear();
        FortCollect.Clear();
        LandCollect.Clear();
        WorldBaseData = null;
    }

    /// <summary>
    /// Plain ascending order for int positions.
    /// </summary>
    int ComparePos(int obj1, int obj2)
    {
        if (obj1 == obj2)
            return 0;
        else
            if (obj1 < obj2)
            return -1;
        return 1;
    }

    /// <summary>
    /// Finds or creates the record for a key and leaves it in WorldBaseData. A cached record of
    /// another type is pooled and evicted first: if key 1027 is cached as a resource but now
    /// arrives as a city, the resource record goes to ResCollect, and a town record comes from
    /// TownCollect or is newly made. Returns false only when the allocator leaves WorldBaseData
    /// null.
    /// </summary>
    bool GetData(int nCurPos, WorldBuildType nType)
    {
        WorldBaseData = null;
        if (MapCacheData.ContainsKey(nCurPos))
        {
            WorldBaseData = MapCacheData[nCurPos];
            if (WorldBaseData.BuildType != nType)
            {
                CollectFun[WorldBaseData.BuildType].Invoke(WorldBaseData);
                WorldBaseData = null;
                MapCacheData.Remove(nCurPos);
                MapPosList.Remove(nCurPos);
            }
        }
        if (WorldBaseData == null)
        {
            // The allocator reports its result through WorldBaseData, not through a return value.
            AllocFun[nType].Invoke();
            if (WorldBaseData == null)
                return false;
            MapCacheData.Add(nCurPos, WorldBaseData);
            MapPosList.Add(nCurPos);
        }
        return true;
    }

    /// <summary>
    /// Packs the city fields in a fixed order for SetData; a key the server did not send becomes a
    /// null element rather than an error.
    /// </summary>
    void AddWorldCity(Hashtable hash)
    {
        if (WorldBaseData == null || hash == null)
            return;
        WorldBaseData.SetData(new object[] { hash["owner"], hash["level"], hash["flag"], hash["city_status"], hash["fighting"], hash["captives"] });
    }


    /// <summary>
    /// Same pattern as the city handler, with owner, level, resource type and status.
    /// </summary>
    void AddWorldRes(Hashtable hash)
    {
        if (WorldBaseData == null || hash == null)
            return;
        WorldBaseData.SetData(new object[] { hash["owner"], hash["level"], hash["res_type"], hash["status"] });

    }

    void AddWorldFort(Hashtable hash)
    {
        if (WorldBaseData == null || hash == null)
            return;
        WorldBaseData.SetData(new object[] { hash["owner"], hash["base_type"] });

    }

    void AddWorldLand(Hashtable hash)
    {
        if (WorldBaseData == null || hash == null)
            return;
        WorldBaseData.SetData(new object[] { hash["base_type"], hash["invade"] });

    }

    void AddWorldRebel(Hashtable hash)
    {
        if (WorldBaseData == null || hash == null)
            return;
        WorldBaseData.SetData(new object[] { hash["cur_hp"], hash["hp_max"], hash["cfg_id"], hash["stat"] });

    }

    #endregion
    //数据收集
    #region 地图数据收集
    void CollectTownData(MapBaseCacheData data)
    {
        // The Contains check stops one record from entering a pool twice, which would hand the
        // same instance to two tiles; the check is a linear scan.
        if (!TownCollect.Contains(data))
            TownCollect.Add(data);
    }

    void CollectResData(MapBaseCacheData data)
    {
        if (!ResCollect.Contains(data))
            ResCollect.Add(data);
    }

    void CollectFortData(MapBaseCacheData data)
    {
        if (!FortCollect.Contains(data))
            FortCollect.Add(data);
    }

    void CollectLandData(MapBaseCacheData data)
    {
        if (!LandCollect.Contains(data))
            LandCollect.Add(data);
    }

    void CollectRebelData(MapBaseCacheData data)
    {
        if (!RebelCollect.Contains(data))
            RebelCollect.Add(data);
    }
    #endregion
    //数据分配

    #region 地图数据分配
    void NewTownData()
    {
        // Reuses the oldest pooled record if there is one, otherwise allocates a new one, and
        // passes the result back through WorldBaseData. RemoveAt(0) shifts the rest of the list.
        WorldBaseData = null;
        if (TownCollect.Count > 0)
        {
            WorldBaseData = TownCollect[0];
            TownCollect.RemoveAt(0);
            return;
        }
        WorldBaseData = new WorldTownData();
    }

    void NewResData()
    {
        WorldBaseData = null;
        if (ResCollect.Count > 0)
        {
            WorldBaseData = ResCollect[0];
            ResCollect.RemoveAt(0);
            return;
        }
        WorldBaseData = new WorldResData();
    }

    void NewFortData()
    {
        WorldBaseData = null;
        if (FortCollect.Count > 0)
        {
            WorldBaseData = FortCollect[0];
            FortCollect.RemoveAt(0);
            return;
        }
        WorldBaseData = new WorldFortData();
    }

    void NewLandData()
    {
        WorldBaseData = null;
        if (LandCollect.Count > 0)
        {
            WorldBaseData = LandCollect[0];
            LandCollect.RemoveAt(0);
            return;
        }
        WorldBaseData = new WorldLandData();
    }

    void NewRebelData()
    {
        WorldBaseData = null;
        if (RebelCollect.Count > 0)
        {
            WorldBaseData = RebelCollect[0];
            RebelCollect.RemoveAt(0);
            return;
        }
        WorldBaseData = new WorldRebelData();
    }
     /// <summary>
     /// Clears references first, then asks Unity to unload assets that are no longer referenced.
     /// </summary>
     void OnDestroy()
    {
        ReMoveAllData();
        Resources.UnloadUnusedAssets();
    }
    #endregion
}

/// <summary>
/// Plain holder for one chat message's fields; bNew starts true, and every other field starts at
/// its default.
/// </summary>
public class ChatData
{
    public bool bNew = true;
    public long nRoom;
    public byte nChatType;
    public long nChatID;
    public long nUserID;
    public string strName;
    public string strMsg;
    public int nHeadID;
    public long nTargetID;
    public byte nGiftType;
    public long nItemID;
    public long nItemCount;
    public long nCreateTime;
    public bool bMe;
    public bool bSuperLink;
    public int param1;
    public int param2;
    public int param3;
    public int param4;
    public int param5;
}
