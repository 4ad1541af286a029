using System;
using System.Collections;
using UnityEngine;

namespace LuaFramework
{
    public class DBCtrData
    {
        public bool bSucces;
        public byte[] ByteData;
    }

    public class DBManager : Base
    {
        public void SetDBCtr(DBCtrlType type, string key, byte[] data = null, Action<DBCtrData> call = null, Action<AssetBundle> abcall = null, bool bAB = false)
        {
            throw new NotImplementedException();
        }

        public void RemoveBundle(string key)
        {
            throw new NotImplementedException();
        }

        public void RemoveBundleData(string key)
        {
            throw new NotImplementedException();
        }

        public IEnumerator LoadFormWWWForAndroid()
        {
            throw new NotImplementedException();
        }

        public void SaveVerSion(Hashtable hash)
        {
            throw new NotImplementedException();
        }
    }
}
