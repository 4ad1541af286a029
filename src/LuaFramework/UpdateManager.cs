using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace LuaFramework
{
    /// <summary>
    /// 更新管理：the loading progress, the update downloads and the Lua files of the server mode.
    /// </summary>
    public class UpdateManager : Base
    {
        private UnityWebRequest CurRequest;

        /// <summary>
        /// 刷新加载进度：the loading cover's progress bar.
        /// </summary>
        public void RefreshProcess(int nCur, int nMax)
        {
            Slider slider = Util.Get<Slider>(gamemager.GUIRoot, "Canvas1/GuiCamera1/Cover/loading/process");
            if (slider != null)
            {
                slider.value = (float)nCur / nMax;
            }
        }

        /// <summary>
        /// 本地版本交给Lua的更新检查
        /// </summary>
        public void GetLocalVersion()
        {
            gamemager.GetVersionNum((string strVersion) =>
            {
                Util.CallMethod("update_check", "checkversion", strVersion);
            });
        }

        public void CloseGateWaySocket()
        {
            if (CurRequest != null)
            {
                CurRequest.Dispose();
                CurRequest = null;
            }
        }

        /// <summary>
        /// 开始更新：the table maps each file, relative to the persistent data folder, to its address.
        /// </summary>
        public void StartUpdateByHash(Hashtable hash)
        {
            StartCoroutine(DownLoadFiles(hash));
        }

        private IEnumerator DownLoadFiles(Hashtable hash)
        {
            int nIndex = 0;
            foreach (DictionaryEntry item in hash)
            {
                string strFile = Convert.ToString(item.Key);
                CurRequest = UnityWebRequest.Get(Convert.ToString(item.Value));
                yield return CurRequest.SendWebRequest();
                if (CurRequest == null)
                {
                    yield break;
                }
                if (CurRequest.error != null)
                {
                    Util.Log("Update " + strFile + " fail, " + CurRequest.error, true, false, "<color=#ffffff>");
                    CloseGateWaySocket();
                    gamemager.LocalBox.OPenMsg("Update is fail \nPlease check the network.", MsgType.Type_UpdateFail);
                    yield break;
                }
                string strPath = Path.Combine(Application.persistentDataPath, strFile);
                Directory.CreateDirectory(Path.GetDirectoryName(strPath));
                File.WriteAllBytes(strPath, CurRequest.downloadHandler.data);
                nIndex++;
                RefreshProcess(40 + 40 * nIndex / hash.Count, 100);
            }
            CloseGateWaySocket();
            Util.CallMethod("update_check", "updatefinish");
        }

        /// <summary>
        /// Lua服务器模式：the files that files.txt at the local server (GameManager.strLocalIP) lists
        /// go into the Lua folder, then the boot goes on.
        /// </summary>
        public IEnumerator GetLuaDataFormSeverByBuildModel()
        {
            string strUrl = "http://" + gamemager.strLocalIP + "/";
            CurRequest = UnityWebRequest.Get(strUrl + "files.txt");
            yield return CurRequest.SendWebRequest();
            string[] files = null;
            if (CurRequest != null && CurRequest.error == null)
            {
                files = System.Text.Encoding.UTF8.GetString(CurRequest.downloadHandler.data).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
            for (int i = 0; files != null && i < files.Length; i++)
            {
                CurRequest = UnityWebRequest.Get(strUrl + files[i]);
                yield return CurRequest.SendWebRequest();
                if (CurRequest == null || CurRequest.error != null)
                {
                    files = null;
                    break;
                }
                string strPath = Application.dataPath + "/Lua/" + files[i];
                Directory.CreateDirectory(Path.GetDirectoryName(strPath));
                File.WriteAllBytes(strPath, CurRequest.downloadHandler.data);
            }
            CloseGateWaySocket();
            if (files == null)
            {
                gamemager.LocalBox.OPenMsg("Connect is fail \nPlease check the network.", MsgType.Type_ConnectFail);
                yield break;
            }
            UpdateMager.RefreshProcess(81, 100);
            gamemager.InitEnd();
        }
    }
}
