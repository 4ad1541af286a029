using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// 行军数据：one march on a route.
    /// </summary>
    public class WarMarchData
    {
        public int nBindID;
        public int nSrcX;
        public int nSrcY;
        public int nDestX;
        public int nDestY;
        public Vector3 vSrcPos;
        public Vector3 vDestPos;
        public long nOwnID;
        public int nAllianceID;
        public long StartTime;
        public long EndTime;
        public int nMarchType;
        public GameObject MarchObj;
    }

    /// <summary>
    /// 战斗数据：the player's own battle march.
    /// </summary>
    public class WarData
    {
        public WarMarchData CurData;
        public bool bBattle;
    }

    public class FunParms
    {
        public WarMarchData Marchdata;
    }

    /// <summary>
    /// 行军线：a route's ends and the line that draws it.
    /// </summary>
    public class WarLineData
    {
        public int nSrcX;
        public int nSrcY;
        public int nDestX;
        public int nDestY;
        public Vector3 vSrcPos;
        public Vector3 vDestPos;
        public LineAnima LineScr;

        public bool IsMe(int nSx, int nSy, int nDx, int nDy)
        {
            throw new NotImplementedException();
        }

        public void AddNewMarchiObj(WarMarchData data, long nCurTime)
        {
            throw new NotImplementedException();
        }

        public void CreateNewMarchObj(Hashtable march, long nCurTime, Transform parent, GameObject prefab)
        {
            throw new NotImplementedException();
        }
    }

    public class WarManager : Base
    {
        public WarData GetWarData(int nBindID)
        {
            throw new NotImplementedException();
        }

        public void ResetWarMarch()
        {
            throw new NotImplementedException();
        }

        public void ClearWar()
        {
            throw new NotImplementedException();
        }
    }
}
