/*
 * Caches world-map entries and wraps asynchronous map loads. The base class holds tile position,
 * index and alliance fields, and its virtual getters return zero, ResType.None or null. Subclasses
 * for towns, resources, forts, land and rebels fill their own fields from a positional object
 * array in SetData and override only the getters they back, so any entry can be queried through
 * the base type without checking BuildType. MapBundleOperation starts a load in its constructor
 * and sets a flag from the load callback. MoveNext stays true until that flag is set, so an
 * enumerator loop, such as a Unity coroutine, keeps waiting for the load.
 */
using UnityEngine;
using System.Collections;


 /// <summary>
 /// Lets XLua-generated bindings call this type from Lua; only the base class carries the
 /// attribute.
 /// </summary>
 [XLua.LuaCallCSharp]
public class MapBaseCacheData
{
   public string strName;  //名称
   
	public  Vector3  vPos;
	public  int  nX;
        public int nY;
	public int nArrayPos,nMapPos;	
	public int nIndex;  //索引（region和cluster中的索引）

	public string  abbr;//缩写
	public string alliance_name;    //联盟全名
	public int col;		//颜色
	public string strLV;	//等级

	public int  nGuildID;  //联盟id
	public string strLandabbr = string.Empty;  // 联盟名称缩写
	public string strLandGuideName= string.Empty; //联盟导旗标识
	public int  nLandGuildID;  //联盟id土地
	public int nLandColor;  // 可占地的联盟id
        public WorldBuildType BuildType;

        /// <summary>
        /// Does nothing here. Each override reads fixed array positions, so a shorter array throws
        /// IndexOutOfRangeException, and a value that cannot convert makes the Convert call throw.
        /// </summary>
        public virtual void SetData(params object[] array)
	{

	}
   public virtual long GetOwnID()
   {
        return 0;
   }

   public virtual ushort  GetFlag()
   {
       return 0;
   }
   public virtual ResType GetResType()
   {
       return ResType.None;
   }
   public virtual ushort GetDataType()
   {
       return 0;
   }
  
  public virtual ushort GetCfgID()
   {
       return 0;
   }
    public virtual ushort  GetCityStatus()
   {
       return 0;
   }

  public virtual  int GetAllianceID()
     {
         return 0;

     }
  public virtual long  GetCurHp()
   {
       return 0;

   }
  public virtual long  GetMaxHp()
     {
         return 0;
     }
    public virtual Hashtable  GetCaptive()
     {
         return null;
     }
   public virtual  long GetInvade()
   {
       return 0;

   }

  
}
//体散数据
public class WorldTownData : MapBaseCacheData
{
    public long nOwnID;
    public ushort nFlag;

    public ushort nCityStatus;
    public bool bFighting;//战斗中标识
    public Hashtable  CaptiveList;
   public WorldTownData()
    {
        BuildType = WorldBuildType.Type_City;
    }
    public override void SetData(params object[] array)
    {
        // Layout: [0] owner id, [1] level text, [2] flag, [3] city status, [4] fighting, [5] a
        // Hashtable that may hold a "list" entry.
        nOwnID = System.Convert.ToInt64(array[0]);
        strLV = array[1].ToString();

        nFlag = System.Convert.ToUInt16(array[2]);
        nCityStatus = System.Convert.ToUInt16(array[3]);
       
        bFighting = System.Convert.ToBoolean(array[4]);
        Hashtable  Captivetable = (Hashtable)array[5];
        // Cleared first so a captive list from an earlier call is not kept when the new table has
        // no "list" key.
        CaptiveList = null;
        if (Captivetable.ContainsKey("list"))
        {
           CaptiveList= (Hashtable)Captivetable["list"];
        }
       
         
    }
    /// <summary>
    /// Returns nGuildID, which SetData never writes, so the value is whatever the caller assigned
    /// directly. Other subclasses return 0 from the base.
    /// </summary>
    public override int GetAllianceID()
    {
        return  nGuildID;
    }

    public override long GetOwnID()
    {
        return nOwnID;
    }
    public override ushort GetCityStatus()
    {
        return nCityStatus;
    }
    public override ushort GetFlag()
    {
        return nFlag;
    }
    public override Hashtable  GetCaptive()
    {
        return CaptiveList;
    }
}

//资源
 public class WorldResData : MapBaseCacheData
{
   public long nOwnID;
    public ResType nType;
    public byte nResStatus ;//资源状态 0=正常状态  1=资源保护中  2= 战争随机出现
    public WorldResData()
    {
        BuildType = WorldBuildType.Type_Res;
    }
    public override void SetData(params object[] array)
    {
        nOwnID = System.Convert.ToInt64(array[0]);
        strLV = array[1].ToString();
        // The short is cast to ResType without any range check, so an unknown number becomes an
        // unnamed enum value.
        nType = (ResType)System.Convert.ToInt16(array[2]);
        nResStatus = System.Convert.ToByte(array[3]);
   
    }
    /// <summary>
    /// Widens the byte status (0, 1 or 2 per the field comment) so resources and towns answer
    /// through the same getter.
    /// </summary>
    public override ushort GetCityStatus()
    {
        return nResStatus;
    }

    public override long GetOwnID()
    {
        return nOwnID;
    }
    public override ResType GetResType()
    {
        return nType;
    }
}

//投石堡垒
public class WorldFortData : MapBaseCacheData
{

    public byte nType;
    public long nOwnID;

    public WorldFortData()
    {
        BuildType = WorldBuildType.Type_Fort;
    }

    public override void SetData(params object[] array)
    {
        // Layout: [0] owner id, [1] type, which GetDataType returns.
        nOwnID = System.Convert.ToInt64(array[0]);
        nType = System.Convert.ToByte(array[1]);
    }

    public override long GetOwnID()
    {
        return nOwnID;
    }
    public override ushort GetDataType()
    {
        return nType;
    }
}

//土地
public class WorldLandData : MapBaseCacheData
{
    public ushort nType;
    public long nInvade;

    public WorldLandData()
    {
        BuildType = WorldBuildType.Type_Land;
    }

    public override void SetData(params object[] array)
    {
        // Layout: [0] type, [1] invade value. Land carries no owner, so GetOwnID stays 0.
        nType = System.Convert.ToUInt16(array[0]);
        nInvade = System.Convert.ToInt64(array[1]);
    }

    
    public override ushort GetDataType()
    {
        return nType;
    }
    public override  long GetInvade()
    {
        return nInvade;
    }
}

//叛军
 public class WorldRebelData : MapBaseCacheData
{
    public long nCurHP;
    public long nMaxHp;
    public ushort nCfgID;  //配置表id
    public byte  nStat;
    public WorldRebelData()
    {
        BuildType = WorldBuildType.Type_Rebel;
    }
    public override void SetData(params object[] array)
    {
        // Layout: [0] current HP, [1] max HP, [2] config id, [3] status byte.
        nCurHP = System.Convert.ToInt64(array[0]);
        nMaxHp = System.Convert.ToInt64(array[1]);
        nCfgID = System.Convert.ToUInt16(array[2]);
        nStat = System.Convert.ToByte(array[3]);
    }

    public override long GetCurHp()
    {
        return nCurHP;
    }
    public override long GetMaxHp()
    {
         return nMaxHp;
    }
    public override ushort GetCfgID()
    {
        return nCfgID;
    }

}


/// <summary>
/// Each constructor starts exactly one load: a texture into a material, an image from a bundle, or
/// a map config by index. If the manager runs the callback synchronously, the operation is already
/// done when construction returns.
/// </summary>
public class MapBundleOperation : MapBundleIterator
{
    protected Material RequestUI;
    protected  LuaFramework.ImageManger  Imagemager;
    protected LuaFramework.MapManager mapmager; 

    protected bool bComplete=false;
    public MapBundleOperation(string strMap,Material PicUI,LuaFramework.ImageManger mager)
    {
        RequestUI = PicUI;
        bComplete = false;
        mager.LoadTexture(strMap, RequestUI, () =>
        {
            bComplete = true;
        });
    }

    ////////地图背景
    public MapBundleOperation(string  strAB,string strPic, LuaFramework.ImageManger mager)
    {
        bComplete = false;
        mager.LoadImageAb(strAB, strPic, () =>
        {
            bComplete = true;
        });
    }
    public MapBundleOperation(int nIndex, LuaFramework.MapManager mager)
    {
        bComplete = false;
      
        mager.LoadMapConfigByIndex(nIndex,()=>
         {
             bComplete = true;
           
        } );
    }

    public override bool IsDone()
    {
       return bComplete;
    }

    /// <summary>
    /// Always true and never consulted by MoveNext, so completion depends only on IsDone.
    /// </summary>
    public override bool Update()
    {
        return true;
    }
}

/// <summary>
/// Adapts IsDone to IEnumerator. Current is always null, MoveNext just negates IsDone, and Reset
/// does nothing, so an instance cannot be restarted.
/// </summary>
public abstract class MapBundleIterator : IEnumerator
{
    public abstract bool Update();
    public abstract bool IsDone();
    public object Current => null;

    #region IEnumerator interface

    public bool MoveNext()
    {
        return !IsDone();
    }

    public void Reset()
    {
    }

    #endregion
}
