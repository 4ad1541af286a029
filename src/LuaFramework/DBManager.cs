/*
 * Keeps one SQLite connection to a key → blob table, opened lazily by the first statement or
 * reopened when a path is opened explicitly. SetDBCtr is the entry point: it runs an open, read,
 * upsert or delete, logs any exception and passes a DBCtrData to the optional callback before
 * returning. The one exception is a bundle read, which answers through abcall instead. Bundle
 * reads go through GetBundle, which caches each AssetBundle by key in BundleList until
 * RemoveBundle or RemoveBundleData unloads it. At boot, LoadFormWWWForAndroid copies the shipped
 * database over the persistent one and then opens it, and SaveVerSion stores a version Hashtable
 * as nested JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;
using UnityEngine;
using quicksdk.SimpleJSON;

namespace LuaFramework
{
    /// <summary>
    /// Result that SetDBCtr hands to its callback; ByteData is filled only by a plain Type_Get.
    /// </summary>
    public class DBCtrData
    {
        /// <summary>
        /// For a read, true when the key has a row. For an update or delete, true when a connection
        /// exists. For an open, true when Open succeeded.
        /// </summary>
        public bool bSucces;
        public byte[] ByteData;
    }

    /// <summary>
    /// 本地数据库：one key → blob table in the SQLite file; bundles made from blobs stay loaded until
    /// they are released.
    /// </summary>
    public class DBManager : Base
    {
        /// <summary>
        /// Null until Open succeeds and again after Close; Execute reopens DBPath when it finds it
        /// null.
        /// </summary>
        private SqliteConnection DBConnect;
        /// <summary>
        /// Bundles made from blobs, by key; an entry leaves only through Release.
        /// </summary>
        private Dictionary<string, AssetBundle> BundleList = new Dictionary<string, AssetBundle>();

        private string DBPath
        {
            get { return Application.persistentDataPath + "/DataFile.db"; }
        }

        private bool Open(string strPath)
        {
            // Closing first makes reopening replace the current connection rather than keep two.
            Close();
            try
            {
                // With pooling off, disposing the connection really closes the file, which
                // LoadFormWWWForAndroid then overwrites.
                DBConnect = new SqliteConnection("Data Source=" + strPath + ";Pooling=False");
                DBConnect.Open();
                // DBConnect is already set here, so Execute does not call Open again; a fresh,
                // empty file gets its table.
                Execute("CREATE TABLE IF NOT EXISTS datatable (key TEXT PRIMARY KEY, value BLOB)", null, null);
                return true;
            }
            catch (Exception e)
            {
                Util.Log("DB open fail " + e.Message, true);
                // Drops a half-opened connection so the next Execute tries to open again.
                Close();
                return false;
            }
        }

        private void Close()
        {
            if (DBConnect != null)
            {
                DBConnect.Dispose();
                DBConnect = null;
            }
        }

        private object Execute(string strSql, string key, byte[] data)
        {
            // With no connection and a failed open, null comes back with no exception, and a read
            // takes that as a missing key.
            if (DBConnect == null && !Open(DBPath))
            {
                return null;
            }
            using (SqliteCommand cmd = DBConnect.CreateCommand())
            {
                cmd.CommandText = strSql;
                // Parameters are bound only when given, so every statement that names $key or
                // $value must be passed the matching argument.
                if (key != null)
                {
                    cmd.Parameters.AddWithValue("$key", key);
                }
                if (data != null)
                {
                    cmd.Parameters.AddWithValue("$value", data);
                }
                // ExecuteScalar gives the first column of the first row: the blob for a SELECT,
                // and null when no row matches.
                return cmd.ExecuteScalar();
            }
        }

        private byte[] GetBlob(string key)
        {
            // The `as` cast turns a missing row or a non-blob value into null.
            return Execute("SELECT value FROM datatable WHERE key = $key", key, null) as byte[];
        }

        /// <summary>
        /// For Type_Open, key is a file path and not a row key. The callback is called after every
        /// type and also after an exception. A bundle read (bAB) returns through abcall and skips
        /// call, unless GetBundle throws.
        /// </summary>
        public void SetDBCtr(DBCtrlType type, string key, byte[] data = null, Action<DBCtrData> call = null, Action<AssetBundle> abcall = null, bool bAB = false)
        {
            DBCtrData result = new DBCtrData();
            try
            {
                switch (type)
                {
                    case DBCtrlType.Type_Open:
                        result.bSucces = Open(key);
                        break;
                    case DBCtrlType.Type_Get:
                        if (bAB)
                        {
                            if (abcall != null)
                            {
                                abcall(GetBundle(key));
                            }
                            return;
                        }
                        result.ByteData = GetBlob(key);
                        // A zero-length blob still counts as found, because only null fails.
                        result.bSucces = result.ByteData != null;
                        break;
                    case DBCtrlType.Type_Updata:
                        // Null data becomes an empty array so that $value is always bound; the row
                        // then holds a zero-length blob.
                        Execute("INSERT OR REPLACE INTO datatable (key, value) VALUES ($key, $value)", key, data ?? new byte[0]);
                        // Execute returns null here whether or not the statement ran, so success
                        // is judged by whether the connection could be opened.
                        result.bSucces = DBConnect != null;
                        break;
                    case DBCtrlType.Type_Del:
                        Execute("DELETE FROM datatable WHERE key = $key", key, null);
                        result.bSucces = DBConnect != null;
                        break;
                }
            }
            catch (Exception e)
            {
                Util.Log("DB " + type + " " + key + " fail " + e.Message, true);
                result.bSucces = false;
            }
            // The callback runs on the caller's thread before SetDBCtr returns.
            if (call != null)
            {
                call(result);
            }
        }

        /// <summary>
        /// A loaded bundle is handed out again; otherwise it is made from the blob, or null.
        /// </summary>
        private AssetBundle GetBundle(string key)
        {
            AssetBundle ab;
            // Unity's null check is also true for a destroyed bundle, so a cached entry that has
            // been unloaded is loaded again and overwritten below.
            if (BundleList.TryGetValue(key, out ab) && ab != null)
            {
                return ab;
            }
            byte[] bytes = GetBlob(key);
            if (bytes == null)
            {
                return null;
            }
            // A failed load returns null and is not cached, so the next request tries the blob
            // again.
            ab = AssetBundle.LoadFromMemory(bytes);
            if (ab != null)
            {
                BundleList[key] = ab;
            }
            return ab;
        }

        /// <summary>
        /// 卸载资源包和它的资源
        /// </summary>
        public void RemoveBundle(string key)
        {
            Release(key, true);
        }

        /// <summary>
        /// 只释放资源包的数据，已加载的资源保留
        /// </summary>
        public void RemoveBundleData(string key)
        {
            Release(key, false);
        }

        /// <summary>
        /// The entry is removed before Unload, and a key that is not cached does nothing. When
        /// bAssets is true, assets already loaded from the bundle are unloaded too.
        /// </summary>
        private void Release(string key, bool bAssets)
        {
            AssetBundle ab;
            if (BundleList.TryGetValue(key, out ab))
            {
                BundleList.Remove(key);
                if (ab != null)
                {
                    ab.Unload(bAssets);
                }
            }
        }

        /// <summary>
        /// 从StreamingAssets拷贝数据库，打开后继续启动
        /// </summary>
        public IEnumerator LoadFormWWWForAndroid()
        {
            string strSrc = Application.streamingAssetsPath + "/DataFile.db";
            bool bCopy = false;
            try
            {
                // The open connection is closed first so that the copy can replace its file.
                Close();
                Directory.CreateDirectory(Application.persistentDataPath);
                // Overwrite is true, so each boot replaces the persistent database with the
                // shipped one.
                File.Copy(strSrc, DBPath, true);
                bCopy = true;
            }
            catch (Exception e)
            {
                Util.Log("DB copy fail " + e.Message, true, false, "<color=#ffffff>");
            }
            // Waits one frame before reporting the result or going on.
            yield return null;
            if (!bCopy)
            {
                gamemager.LocalBox.OPenMsg("DB Copy is error \nPlease restart game.", MsgType.None);
                Logmager.AddDataToList("boot", "dbcopyfail", "boot");
                yield break;
            }
            Logmager.AddDataToList("boot", "dbcopyok", "boot");
            // The open callback runs synchronously. On success, boot goes on to the version
            // number, 35% progress and the base Lua.
            SetDBCtr(DBCtrlType.Type_Open, DBPath, null, delegate (DBCtrData dbdata)
            {
                if (!dbdata.bSucces)
                {
                    gamemager.LocalBox.OPenMsg("DB Order is error \nPlease restart game.", MsgType.None);
                    Logmager.AddDataToList("boot", "dbopenfail", "boot");
                    return;
                }
                Logmager.AddDataToList("boot", "dbopenok", "boot");
                gamemager.SetVersionNum();
                UpdateMager.RefreshProcess(35, 100);
                gamemager.StartBaseLua();
            });
        }

        /// <summary>
        /// 保存版本表：as JSON text under "versionid".
        /// </summary>
        public void SaveVerSion(Hashtable hash)
        {
            // Stored with no callback, so a failed write is only logged.
            SetDBCtr(DBCtrlType.Type_Updata, "versionid", Encoding.UTF8.GetBytes(ToJSON(hash).ToString()));
        }

        /// <summary>
        /// Keys and plain values become strings, and nested Hashtables become nested objects. For
        /// example, {a: 1, b: {c: true}} gives {"a":"1","b":{"c":"True"}}.
        /// </summary>
        private static JSONNode ToJSON(Hashtable hash)
        {
            JSONClass node = new JSONClass();
            foreach (DictionaryEntry item in hash)
            {
                Hashtable child = item.Value as Hashtable;
                node.Add(Convert.ToString(item.Key), child != null ? ToJSON(child) : new JSONData(Convert.ToString(item.Value)));
            }
            return node;
        }

        void OnDestroy()
        {
            // Releases the database file when the component is destroyed.
            Close();
        }
    }
}
