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

        public int GetBuildLV(int nType)
        {
            throw new NotImplementedException();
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
