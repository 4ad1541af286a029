using System;
using System.Collections;
using UnityEngine;

namespace LuaFramework
{
    public class CityManager : Base
    {
        private Hashtable BuildHash;

        public bool IsCreateCity
        {
            get { throw new NotImplementedException(); }
        }

        public void SetMapData(string strAB, int nX, int nY, int nW, int nH)
        {
            throw new NotImplementedException();
        }

        public void ExitCity()
        {
            throw new NotImplementedException();
        }

        public void ExitAnima()
        {
            throw new NotImplementedException();
        }

        public void ReSetCity()
        {
            throw new NotImplementedException();
        }

        public void RefreshBuild()
        {
            throw new NotImplementedException();
        }

        public void StopAllAnima()
        {
            throw new NotImplementedException();
        }

        public void StartAllAnima()
        {
            throw new NotImplementedException();
        }

        public void SetAutoMove(Vector3 vPos, float fTime)
        {
            throw new NotImplementedException();
        }

        public void MoveToBuild(int nPos, float fTime)
        {
            throw new NotImplementedException();
        }

        public void GuideToClickBuild(GameObject obj, float fTime)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 建筑等级：the highest level of the buildings of that type in the building table, or 0.
        /// </summary>
        public int GetBuildLV(int nType)
        {
            int nLV = 0;
            if (BuildHash == null)
            {
                return nLV;
            }
            foreach (DictionaryEntry item in BuildHash)
            {
                Hashtable build = item.Value as Hashtable;
                if (build != null && Convert.ToInt32(build["type"]) == nType)
                {
                    nLV = Math.Max(nLV, Convert.ToInt32(build["level"]));
                }
            }
            return nLV;
        }

        public Hashtable GetBuildHash()
        {
            return BuildHash;
        }

        public void SetBuildHash(Hashtable hash)
        {
            BuildHash = hash;
        }
    }
}
