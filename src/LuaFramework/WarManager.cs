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
        public bool bFlag;      //本次刷新仍在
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
            return nSrcX == nSx && nSrcY == nSy && nDestX == nDx && nDestY == nDy;
        }

        public void AddNewMarchiObj(WarMarchData data, long nCurTime)
        {
            LineScr.AddMarch(data, nCurTime);
        }

        /// <summary>
        /// 生成行军对象：a march already on the line takes the new times; a new one gets an object
        /// from the prefab under parent.
        /// </summary>
        public void CreateNewMarchObj(Hashtable march, long nCurTime, Transform parent, GameObject prefab)
        {
            int nBindID = Convert.ToInt32(march["march_id"]);
            WarMarchData data = LineScr.GetMarchDataByBindid(nBindID);
            if (data == null)
            {
                data = new WarMarchData();
                data.nBindID = nBindID;
                data.MarchObj = UnityEngine.Object.Instantiate(prefab);
                data.MarchObj.name = "march_" + nBindID;
                data.MarchObj.transform.SetParent(parent, false);
                data.MarchObj.SetActive(true);
            }
            data.nSrcX = nSrcX;
            data.nSrcY = nSrcY;
            data.nDestX = nDestX;
            data.nDestY = nDestY;
            data.vSrcPos = vSrcPos;
            data.vDestPos = vDestPos;
            data.nOwnID = Convert.ToInt64(march["owner"]);
            Hashtable alliance = march["alliance"] as Hashtable;
            data.nAllianceID = alliance == null ? 0 : Convert.ToInt32(alliance["id"]);
            data.StartTime = Convert.ToInt64(march["prog_start"]);
            data.EndTime = Convert.ToInt64(march["prog_end"]);
            data.nMarchType = Convert.ToInt32(march["march_type"]);
            AddNewMarchiObj(data, nCurTime);
        }
    }

    /// <summary>
    /// 战斗管理：the player's own marches in battle, found on the march lines by their march id.
    /// </summary>
    public class WarManager : Base
    {
        private Dictionary<int, WarData> WarList = new Dictionary<int, WarData>();

        /// <summary>
        /// The WarData of the player's own march with that id, or null when no line holds it.
        /// </summary>
        public WarData GetWarData(int nBindID)
        {
            WarData data;
            if (WarList.TryGetValue(nBindID, out data))
            {
                return data;
            }
            foreach (LineAnima line in gamemager.LineRoot.GetComponentsInChildren<LineAnima>(true))
            {
                WarMarchData march = line.GetMarchDataByBindid(nBindID);
                if (march != null && gamemager.IsMe(march.nOwnID))
                {
                    data = new WarData();
                    data.CurData = march;
                    data.bBattle = true;
                    WarList.Add(nBindID, data);
                    return data;
                }
            }
            return null;
        }

        public void ResetWarMarch()
        {
            WarList.Clear();
        }

        /// <summary>
        /// 清理战斗：drops the marches whose battle is over.
        /// </summary>
        public void ClearWar()
        {
            List<int> endlist = new List<int>();
            foreach (KeyValuePair<int, WarData> item in WarList)
            {
                if (!item.Value.bBattle)
                {
                    endlist.Add(item.Key);
                }
            }
            for (int i = 0; i < endlist.Count; i++)
            {
                WarList.Remove(endlist[i]);
            }
        }
    }
}
