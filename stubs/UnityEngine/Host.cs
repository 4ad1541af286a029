// Stand-in for the Unity engine (UnityEngine): the player's side that the example and the tests
// drive - frames, focus, quit, input, Resources entries, Application paths and the screen size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>Every line written through Debug, in order.</summary>
        public static List<string> LogLines = new List<string>();

        public static bool bEcho = true;

        /// <summary>Set by Application.Quit; the host's loop ends on it.</summary>
        public static bool bQuit
        {
            get { return Application.m_Quit; }
        }

        /// <summary>An empty scene at time 0, with no input, Resources entries or log.</summary>
        public static void Reset()
        {
            Scene.Clear();
            Time.Reset();
            Input.Reset();
            Resources.Entries.Clear();
            AssetBundle.Loaded.Clear();
            LogLines.Clear();
            Application.m_Quit = false;
            bQuitSent = false;
            Application.targetFrameRate = -1;
        }

        public static void SetPaths(string strData, string strStreaming, string strPersistent)
        {
            Application.dataPath = strData;
            Application.streamingAssetsPath = strStreaming;
            Application.persistentDataPath = strPersistent;
            PlayerPrefs.Load();
        }

        public static void SetScreen(int nWidth, int nHeight)
        {
            Screen.width = nWidth;
            Screen.height = nHeight;
        }

        /// <summary>A GameObject outside the scene, as a prefab asset is; build it, then register it.</summary>
        public static GameObject NewPrefab(string strName)
        {
            GameObject go = new GameObject(strName);
            Scene.Roots.Remove(go);
            go.m_Asset = true;
            return go;
        }

        public static void RegisterResource(string strPath, Object obj)
        {
            Resources.Entries[strPath] = obj;
        }

        /// <summary>Runs one frame: Start, Update, coroutines, invokes, then pending destroys.</summary>
        public static void RunFrame(float fDelta)
        {
            Time.Advance(fDelta);
            List<MonoBehaviour> list = Scene.Behaviours();
            foreach (MonoBehaviour mb in list)
            {
                if (mb.isActiveAndEnabled && !mb.m_Started)
                {
                    mb.m_Started = true;
                    Scene.Call(mb, "Start", null);
                }
            }
            foreach (MonoBehaviour mb in list)
            {
                if (mb.isActiveAndEnabled && mb.m_Started)
                    Scene.Call(mb, "Update", null);
            }
            foreach (Coroutine co in Scene.Coroutines.ToArray())
            {
                if (!co.m_Done && (Object.IsNull(co.m_Owner) || !co.m_Owner.gameObject.activeInHierarchy))
                    co.m_Done = true;
                if (!co.m_Done && co.Ready)
                    co.Step();
            }
            Scene.Coroutines.RemoveAll(co => co.m_Done);
            foreach (Scene.InvokeEntry e in Scene.Invokes.ToArray())
            {
                if (Object.IsNull(e.Owner))
                {
                    Scene.Invokes.Remove(e);
                    continue;
                }
                if (Time.time < e.Next || !Scene.Invokes.Contains(e))
                    continue;
                if (e.Rate > 0)
                    e.Next += e.Rate;
                else
                    Scene.Invokes.Remove(e);
                Scene.Call(e.Owner, e.Method, null);
            }
            foreach (KeyValuePair<Object, float> kv in Scene.PendingDestroy.ToArray())
            {
                if (kv.Value <= Time.time)
                {
                    Scene.PendingDestroy.Remove(kv);
                    Scene.DoDestroy(kv.Key);
                }
            }
            Input.EndFrame();
            if (Application.m_Quit && !bQuitSent)
            {
                bQuitSent = true;
                SendQuit();
            }
        }

        static bool bQuitSent;

        public static void SendFocus(bool bFocus)
        {
            Broadcast("OnApplicationFocus", bFocus);
        }

        public static void SendQuit()
        {
            Broadcast("OnApplicationQuit", null);
        }

        static void Broadcast(string strMethod, object value)
        {
            foreach (GameObject go in Scene.AllObjects())
                Scene.Send(go, strMethod, value, false);
        }

        public static void PressKey(KeyCode key)
        {
            Input.m_KeysDown.Add(key);
        }

        /// <summary>A tap of the left mouse button at a screen point, seen on the next frame.</summary>
        public static void Tap(Vector3 vScreen)
        {
            Input.mousePosition = vScreen;
            Input.m_MouseDown[0] = true;
        }
    }
}
