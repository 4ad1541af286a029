/*
 * Drives the loading progress bar and the file downloads. DownLoadFiles and
 * GetLuaDataFormSeverByBuildModel both run DownLoad one file at a time and read the shared
 * bDownLoadOK flag after each one. CurRequest holds the request in flight, so CloseGateWaySocket
 * can dispose of it. A failure shows a message box and stops the sequence. Success moves the
 * progress bar and hands control on, either to Lua's update_check.updatefinish or to
 * gamemager.InitEnd.
 */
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
        /// <summary>
        /// The request in flight, or null once CloseGateWaySocket has disposed of it.
        /// </summary>
        private UnityWebRequest CurRequest;

        /// <summary>
        /// 刷新加载进度：the loading cover's progress bar.
        /// </summary>
        public void RefreshProcess(int nCur, int nMax)
        {
            Slider slider = Util.Get<Slider>(gamemager.GUIRoot, "Canvas1/GuiCamera1/Cover/loading/process");
            if (slider != null)
            {
                // Float division, so 35 of 100 gives 0.35; nMax must not be zero.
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
                // The local version string goes to the Lua function checkversion of update_check.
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

        /// <summary>
        /// Set to false when each DownLoad starts and to true only after its file is written, so it
        /// is read after that coroutine ends.
        /// </summary>
        private bool bDownLoadOK;

        /// <summary>
        /// 下载一个文件到strPath；bDownLoadOK tells whether it came.
        /// </summary>
        private IEnumerator DownLoad(string strUrl, string strPath)
        {
            bDownLoadOK = false;
            CurRequest = UnityWebRequest.Get(strUrl);
            yield return CurRequest.SendWebRequest();
            // CurRequest is null when CloseGateWaySocket ran during the wait.
            if (CurRequest == null || CurRequest.error != null)
            {
                Util.Log("Download " + strUrl + " fail, " + (CurRequest == null ? "closed" : CurRequest.error), true, false, "<color=#ffffff>");
                yield break;
            }
            // Creates the parent folders a nested relative path needs.
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            File.WriteAllBytes(strPath, CurRequest.downloadHandler.data);
            bDownLoadOK = true;
        }

        private IEnumerator DownLoadFiles(Hashtable hash)
        {
            int nIndex = 0;
            foreach (DictionaryEntry item in hash)
            {
                // Yielding the nested coroutine finishes that download before the flag is checked;
                // the key is the relative path and the value is the address.
                yield return DownLoad(Convert.ToString(item.Value), Path.Combine(Application.persistentDataPath, Convert.ToString(item.Key)));
                if (!bDownLoadOK)
                {
                    CloseGateWaySocket();
                    gamemager.LocalBox.OPenMsg("Update is fail \nPlease check the network.", MsgType.Type_UpdateFail);
                    yield break;
                }
                nIndex++;
                // Integer arithmetic takes the bar from 40 to 80: after 3 of 4 files, 40 + 120 / 4
                // = 70, or 0.70. An empty table never reaches this division.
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
            string strLua = Application.dataPath + "/Lua/";
            yield return DownLoad(strUrl + "files.txt", strLua + "files.txt");
            // Each line of files.txt is a file name relative to the server root and the Lua
            // folder.
            string[] files = bDownLoadOK ? File.ReadAllLines(strLua + "files.txt") : new string[0];
            // The loop ends at the first failed download, leaving bDownLoadOK false for the check
            // below.
            for (int i = 0; i < files.Length && bDownLoadOK; i++)
            {
                // Blank lines are skipped, so a trailing newline does not count as a file.
                if (files[i] != string.Empty)
                {
                    yield return DownLoad(strUrl + files[i], strLua + files[i]);
                }
            }
            CloseGateWaySocket();
            if (!bDownLoadOK)
            {
                gamemager.LocalBox.OPenMsg("Connect is fail \nPlease check the network.", MsgType.Type_ConnectFail);
                yield break;
            }
            // 81 is just above the 80 that the update downloads reach.
            RefreshProcess(81, 100);
            gamemager.InitEnd();
        }
    }
}
