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

    /// <summary>
    /// 战斗管理：the player's own marches in battle, taken from the march table by their march id.
    /// </summary>
    public class WarManager : Base
    {
        private Dictionary<int, WarData> WarList = new Dictionary<int, WarData>();

        /// <summary>
        /// The WarData of the player's own march with that id, or null when there is none.
        /// </summary>
        public WarData GetWarData(int nBindID)
        {
            WarData data;
            if (WarList.TryGetValue(nBindID, out data))
            {
                return data;
            }
            Hashtable hash = marchmager.GetMarchHash();
            if (hash == null)
            {
                return null;
            }
            foreach (DictionaryEntry item in hash)
            {
                Hashtable march = (Hashtable)item.Value;
                if (Convert.ToInt32(march["march_id"]) != nBindID || !gamemager.IsMe(Convert.ToInt64(march["owner"])))
                {
                    continue;
                }
                data = new WarData();
                data.CurData = new WarMarchData();
                data.CurData.nBindID = nBindID;
                data.CurData.nOwnID = Convert.ToInt64(march["owner"]);
                data.CurData.nSrcX = Convert.ToInt32(march["src_x"]);
                data.CurData.nSrcY = Convert.ToInt32(march["src_y"]);
                data.CurData.nDestX = Convert.ToInt32(march["dst_x"]);
                data.CurData.nDestY = Convert.ToInt32(march["dst_y"]);
                data.CurData.StartTime = Convert.ToInt64(march["prog_start"]);
                data.CurData.EndTime = Convert.ToInt64(march["prog_end"]);
                data.CurData.nMarchType = Convert.ToInt32(march["march_type"]);
                data.bBattle = true;
                WarList.Add(nBindID, data);
                return data;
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
