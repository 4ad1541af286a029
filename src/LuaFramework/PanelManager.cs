/*
 * Keeps a stack of Lua-driven UI panels and loads prefabs from asset bundles through dbmager,
 * instantiating them in coroutines. PushPanel either shows an existing panel and moves it to the
 * top, or goes CreatePanel, then a bundle fetch, then createui, which instantiates the prefab,
 * notifies Lua, adds a LuaBehaviour and pushes it. panelCur and WaitToCreateList together allow
 * one pending create per name and hide the current panel while restoring it on failure. Names in
 * MainUiList count as main UI and are skipped by the cover check and close-all. The other loaders
 * share the same fetch-then-coroutine pattern and release bundles on a TimerManager delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace LuaFramework {
    public class PanelManager : Base {

        Transform parent;
        /// <summary>
        /// The panel last shown or created; PushPanel compares names against it and may hide it
        /// before showing another.
        /// </summary>
        LuaBehaviour panelCur = null;
        /// <summary>
        /// Top is the most recently shown panel; removals rebuild it through a temporary stack so
        /// the rest keep their order.
        /// </summary>
        private Stack<LuaBehaviour> _panelStack = new Stack<LuaBehaviour>();
        /// <summary>
        /// Names whose creation is in flight; a name is removed on success or on load failure, and
        /// PushPanel refuses names still listed.
        /// </summary>
        List<string> WaitToCreateList = new List<string>();
        /// <summary>
        /// Read by GetConfig, which returns null for a missing key, and cleared in OnDestroy.
        /// </summary>
        Dictionary<string, byte[]> ConfigList = new Dictionary<string, byte[]>();
        /// <summary>
        /// Prefab cache for GetEffectObj, filled by createroot when bSave is true so later requests
        /// instantiate without a bundle fetch.
        /// </summary>
        Dictionary<string, GameObject> ObjPreList = new Dictionary<string, GameObject>();
        /// <summary>
        /// Only the keys matter: ContainsKey decides which panels count as main UI.
        /// </summary>
        Dictionary<string, byte> MainUiList = new Dictionary<string, byte>();

        public PanelManager()
        {

        }

        /// <summary>
        /// The object tagged GuiCamera is looked up only while the cache is null, so a failed
        /// lookup is tried again on the next read.
        /// </summary>
        Transform Parent
        {
            get
            {
                if(parent == null)
                {
                    GameObject go = GameObject.FindWithTag("GuiCamera");
                    if(go != null)
                    {
                        parent = go.transform;
                    }
                }
                return parent;
            }
        }

        void Awake() {
            // Add throws on a duplicate key, so these names must stay distinct and Awake must run
            // once per instance.
            MainUiList.Add("panel_main",1);
            MainUiList.Add("panel_bottom_group", 1);
            MainUiList.Add("panel_world", 1);
            MainUiList.Add("panel_progressList", 1);
            MainUiList.Add("panel_clickbutton", 1);
            MainUiList.Add("panel_cityeffect", 1);
            MainUiList.Add("tips", 1);
            MainUiList.Add("panel_reward", 1);
            MainUiList.Add("panel_server_notice", 1);

        }

        /// <summary>
        /// 判断是否有UI会有遮挡
        /// </summary>
        /// <returns></returns>
        public bool CheckUIActive()
        {
            // Any active panel not in MainUiList counts as covering the screen; hidden panels and
            // main UI are ignored, and an empty stack gives false.
            foreach(LuaBehaviour item in _panelStack)
            {
                if(item.gameObject.activeSelf&&!MainUiList.ContainsKey(item.name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 关闭所有UI
        /// </summary>
        public void CloseAllUI(string str = "") {
            // Panels stay in the stack after CloseUI; the panel named by str and main-UI panels
            // are left alone.
            foreach (LuaBehaviour item in _panelStack)
            {

                if (item.name == str)
                {
                    continue;
                }
                if (item.gameObject.activeSelf&&!MainUiList.ContainsKey(item.name))
                {
                    item.CloseUI();
                }

            }
        }

        /// <summary>
        /// 获取特效资源
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="call"></param>
        public void GetEffectObj(string strName,Action<GameObject> call)
        {
            // A cached prefab is instantiated directly; with a null callback nothing is created,
            // but the method still returns without loading.
            if(ObjPreList.ContainsKey(strName))
            {
                if (call != null)
                {
                    GameObject pre = GameObject.Instantiate(ObjPreList[strName]);
                    call(pre);
                }
                return;
            }
            // On a cache miss the bundle is fetched and createroot runs with bSave true, which
            // fills ObjPreList for the next call.
            dbmager.SetDBCtr(DBCtrlType.Type_Get, strName, null, null, (AssetBundle ab) =>
            {
                if (ab == null)
                {
                    Util.Log(strName + " is Load fail", true);
                    return;
                }
                StartCoroutine(createroot(strName, ab, call,true));

            }, true);
        }

        /// <summary>
        /// 获取UI
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public LuaBehaviour GetUI(string strName) {

            // Enumeration starts at the top, so with duplicate names the most recently pushed one
            // is returned.
            foreach (LuaBehaviour item in _panelStack)
            {
                if(item.name == strName)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 移除UI
        /// </summary>
        /// <param name="strName"></param>
        public void RemoveUI(string strName) {
            // Popping into otherstack reverses the order and pushing back reverses it again, so
            // survivors keep their order; every panel with the name is freed, not only the first.
            Stack<LuaBehaviour> otherstack = new Stack<LuaBehaviour>();

            while (_panelStack.Count > 0)
            {
                LuaBehaviour item = _panelStack.Pop();
                if (item.name.Equals(strName))
                {
                    dbmager.RemoveBundle(item.name);
                    item.Free();
                    continue;
                }
                otherstack.Push(item);
            }
            _panelStack.Clear();
            while (otherstack.Count>0)
            {
                _panelStack.Push(otherstack.Pop());
            }
        }

        /// <summary>
        /// 将某个元素放到栈顶
        /// </summary>
        /// <param name="element"></param>
        void StickElement(LuaBehaviour element)
        {
            if (element == null) return;

            // Every occurrence of element is dropped, the others keep their order, and element is
            // pushed once on top. E.g. stack A,B,C with C on top and element A gives B,C,A.
            Stack<LuaBehaviour> OtherElement = new Stack<LuaBehaviour>();
            while (_panelStack.Count > 0)
            {
                if (_panelStack.Peek() != element)
                {
                    OtherElement.Push(_panelStack.Pop());
                }
                else
                {
                    _panelStack.Pop();
                }
            }
            _panelStack.Clear();
            while (OtherElement.Count > 0)
            {
                _panelStack.Push(OtherElement.Pop());
            }
            _panelStack.Push(element);
        }


        /// <summary>
        /// 清理现有所有UI
        /// </summary>
        public void ClearAllUI() {
            // Pops from the top, releasing each panel's bundle by name before freeing the panel.
            while (_panelStack.Count > 0) {
                LuaBehaviour pCur = _panelStack.Pop();
                dbmager.RemoveBundle(pCur.name);
                pCur.Free();
            }
            _panelStack.Clear();
        }

        /// <summary>
        /// 清理功能UI
        /// </summary>
        public void ClearFunctionUI()
        {
            Stack<LuaBehaviour> otherstack = new Stack<LuaBehaviour>();
            while (_panelStack.Count > 0)
            {
                LuaBehaviour pCur = _panelStack.Pop();
                // Only panels parented directly under gamemager.OtherRoot count as function UI;
                // the bundle is released by the GameObject name, which createui sets to the panel
                // name.
                if (pCur.transform.parent == gamemager.OtherRoot)
                {
                    dbmager.RemoveBundle(pCur.gameObject.name);
                    pCur.Free();
                    continue;
                }
                otherstack.Push(pCur);
            }
            _panelStack.Clear();
            while (otherstack.Count > 0)
            {
                _panelStack.Push(otherstack.Pop());
            }
        }

        public void ReplacePanel(string strName,int nFun)
        {
            // With an empty stack there is nothing to replace, so the push is skipped too.
            if (_panelStack.Count < 1)
            {
                Util.Log("_panelStack is null, don't can replace Panel",true);
                return;
            }
            if (panelCur != null && strName == panelCur.name)
            {
                Util.Log(strName + " is current interface",true);
                return;
            }

            // The top panel is freed and panelCur cleared, so PushPanel's same-name check and
            // Disable step don't act on the freed object.
            LuaBehaviour pCur = _panelStack.Pop();
            pCur.Free();

            pCur = null;
            panelCur = null;
            PushPanel(strName,nFun);
        }

        /// <summary>
        /// 代码控制切换View
        /// </summary>
        /// <param name="name">View名称，对应相关lua模块名称</param>
        /// <param name="nFun"></param>
        public void PushPanel(string strName,int nFun) {

            if (panelCur != null && strName == panelCur.name)
            {
                Debug.Log(strName + " is current interface");
                return;
            }
            // Blocks a second create for the same name while its bundle or asset is still loading.
            if (WaitToCreateList.Contains(strName))
            {
                Util.Log("UI " + strName + "Is Creating! Wait!!",true);
                return;
            }
            WaitToCreateList.Add(strName);
            // The current panel is hidden unless its UI type is 1 or the incoming panel is main
            // UI; CreatePanel and createui use the same test to re-enable it when loading fails.
            if (panelCur != null && panelCur.GetUIType() != 1&&!MainUiList.ContainsKey(strName))
            {
                panelCur.Disable();
            }
            
            // Reuse needs no load: the existing panel is shown and moved to the top, and its name
            // leaves WaitToCreateList at once.
            LuaBehaviour ui = GetUI(strName);
            if (ui == null)
            {
                CreatePanel(strName,nFun);
            }
            else
            {
                // 获取已创建处于隐藏状态保存在_panelStack中的view
                WaitToCreateList.Remove(strName);
                panelCur = ui;
                ui.Enable();
                StickElement(panelCur);
            }
        }

        /// <summary>
        /// Loads the asset named strAB, instantiates it and hands the instance, or null on a failed
        /// load, to the Lua panel_create CallPanelFinish with the nFun id.
        /// </summary>
        private IEnumerator createObj(string strAB,AssetBundle ab,int nFun)
        {
            if (ab == null)
            {
                yield break;
            }

            AssetBundleRequest request = ab.LoadAssetAsync<GameObject>(strAB);
            yield return request;

            if (request == null || request.asset == null)
            {
                Util.CallMethod("panel_create", "CallPanelFinish", nFun,null);
                yield break;
            }

            UnityEngine.Object pre = request.asset;
            GameObject go = Instantiate(pre) as GameObject;

            Util.CallMethod("panel_create", "CallPanelFinish", nFun, go);
            // Bundle release is delayed by 10 seconds, with strAB passed as the timer argument.
            TimerManager.Add(10.0f, (object p) =>
            {
                dbmager.RemoveBundle((string)p);
            }, strAB);
            yield return 0;
        }

        /// <summary>
        /// The callback gets the instance, or null when the asset can't be loaded; with bSave true
        /// the prefab itself is cached, replacing any earlier entry of the same name.
        /// </summary>
        private IEnumerator createroot(string strAB, AssetBundle ab, Action<GameObject> call,bool bSave = false)
        {
            if(ab == null)
            {
                yield break;
            }

            AssetBundleRequest request = ab.LoadAssetAsync<GameObject>(strAB);
            yield return request;

            if (request == null || request.asset == null)
            {
                if (call != null)
                {
                    call(null);
                }
                Util.Log(strAB + " is load fail!!", true);
                yield break;
            }
            UnityEngine.Object pre = request.asset;
            if (pre == null)
            {
                if (call != null)
                {
                    call(null);
                }
                Util.Log(strAB + " is load fail!!", true);
                yield break;
            }

            if(bSave)
            {
                if (ObjPreList.ContainsKey(strAB))
                {
                    ObjPreList[strAB] = (GameObject)pre;
                }else
                {
                    ObjPreList.Add(strAB, (GameObject)pre);
                }
            }

            GameObject go = Instantiate(pre) as GameObject;
            if (call != null)
            {
                call(go);
            }
            TimerManager.Add(10.0f, (object p) =>
            {
                dbmager.RemoveBundle((string)p);
            }, strAB);
            yield return 0;
        }


        /// <summary>
        /// 读取城市地块
        /// </summary>
        /// <param name="strAB"></param>
        /// <param name="call"></param>
        public void LoadCityBuildBoard(string strAB,Action<GameObject> call)
        {
            // Same path as LoadCityRoot, but createbuildboard also catches exceptions thrown when
            // the load starts; on a null bundle only a log is written and call is never invoked.
            dbmager.SetDBCtr(DBCtrlType.Type_Get, strAB, null, null, (AssetBundle ab) =>
            {
                if (ab == null)
                {
                    Util.Log(strAB + "is load Faile", true);
                    return;
                }
                StartCoroutine(createbuildboard(strAB,ab,call));
            }, true);
        }

        private IEnumerator createbuildboard(string strAB, AssetBundle ab, Action<GameObject> call)
        {
            if (ab == null)
            {
                yield break;
            }

            AssetBundleRequest request = null;
            // C# forbids yield inside a try that has a catch clause, so only starting the load is
            // guarded and the wait follows outside.
            try
            {
                request = ab.LoadAssetAsync<GameObject>(strAB);
            }
            catch (Exception e)
            {
                Util.Log(e.ToString(),true);
                yield break;
            }
            

            yield return request;
            
            if (request == null)
            {
                if (call != null)
                {
                    call(null);
                }
                Util.Log(strAB + " is load fail!!", true);
                yield break;
            }
            UnityEngine.Object pre = request.asset;
            if (pre == null)
            {
                if (call != null)
                {
                    call(null);
                }
                Util.Log(strAB + " is load fail!!", true);
                yield break;
            }
            GameObject go = Instantiate(pre) as GameObject;
            if (call != null)
            {
                call(go);
            }
            TimerManager.Add(10.0f, (object p) =>
            {
                dbmager.RemoveBundle((string)p);
            }, strAB);
            yield return 0;
        }

        /// <summary>
        /// 读取对象
        /// </summary>
        /// <param name="strAB"></param>
        /// <param name="nFun"></param>
        public void LoadObj(string strAB,int nFun)
        {
            
            // Only this loader lowercases the bundle key; the asset name given to createObj keeps
            // its case.
            dbmager.SetDBCtr(DBCtrlType.Type_Get, strAB.ToLower(), null, null, (AssetBundle ab) =>
            {
                if (ab == null)
                {
                    // Lua still gets CallPanelFinish, with null, when the bundle is missing.
                    Util.CallMethod("panel_create", "CallPanelFinish", nFun, null);
                    return;
                }
                StartCoroutine(createObj(strAB, ab,nFun));
            },true);
        }

        /// <summary>
        /// 读取系统UI
        /// </summary>
        public void LoadCityRoot(string strAB,Action<GameObject> call)
        {
            // bSave stays false here, so city roots are not added to ObjPreList.
            dbmager.SetDBCtr(DBCtrlType.Type_Get, strAB, null, null, (AssetBundle ab) =>
            {
                if (ab == null)
                {
                    Util.Log(strAB + "is load Faile", true);
                    return;
                }
                StartCoroutine(createroot(strAB, ab, call));
            },true);
        }

        /// <summary>
        /// 创建ui界面
        /// </summary>
        /// <param name="name"></param>
        IEnumerator createui(string name,AssetBundle ab,int nfun) {

            if (ab == null || name == null)
            {
                yield break;
            }
            Util.Log("createui " + name,true);
            AssetBundleRequest request = ab.LoadAssetAsync<GameObject>(name);
            yield return request;


            if (request == null||request.asset == null)
            {
                // Not created: the name may be pushed again, and the panel it hid comes back.
                WaitToCreateList.Remove(name);
                if (panelCur != null && panelCur.GetUIType() != 1 && !MainUiList.ContainsKey(name))
                {
                    panelCur.Enable();
                }
                // The Lua finish handler receives null for the failed create.
                Util.CallMethod("panel_create", "CallPanelFinish", nfun, null);
                Util.Log(name + " is No exit",true);
                yield break;
            }
            UnityEngine.Object pre = request.asset;
            if (pre == null)
            {
                // When the panel_create call returns null, the Lua module named after the panel is
                // asked to finish instead.
                object[] earr = Util.CallMethod("panel_create","CallPanelFinish", nfun, null);

                if (earr == null)
                {
                    Util.CallMethod(name, "CallPanelFinish", null);
                }
                yield break;
            }
            GameObject go = Instantiate(pre) as GameObject;
            if(go == null)
            {
                object[] earr = Util.CallMethod("panel_create", "CallPanelFinish", nfun, null);

                if (earr == null)
                {
                    Util.CallMethod(name, "CallPanelFinish", null);
                }
                yield break;
            }
            // Instantiate appends a clone suffix, and GetUI, PushPanel and the remove methods
            // match panels by GameObject name, so the bare name is restored.
            go.name = name;

            object[] arr = Util.CallMethod("panel_create", "CallPanelFinish", nfun, go);

            if (arr == null)
            {
                // When panel_create returns null, the panel's own module gets the new GameObject
                // directly.
                Util.CallMethod(name, "CallPanelFinish", go);
            }

            // The LuaBehaviour is added only after the Lua callbacks run; it then becomes panelCur
            // and the stack top.
            var scr = go.AddComponent<LuaBehaviour>();

            panelCur = scr;
            _panelStack.Push(scr);

            if (WaitToCreateList.Contains(name))
            {
                WaitToCreateList.Remove(name);
            }
            // After 5 seconds RemoveBundleData is called, not the RemoveBundle used when panels
            // are freed.
            TimerManager.Add(5.0f, (object p) =>
            {
                dbmager.RemoveBundleData((string)p);
            }, name);
            Util.Log("CreatePanel::>> " + name,true);
            yield return 0;
        }

        /// <summary>
        /// 创建ui后续操作
        /// </summary>
        /// <param name="name"></param>
        void CreatePanel(string name,int nfun) {

            // On a missing bundle the pending name is cleared and the panel hidden by PushPanel is
            // shown again, as in createui's failure path, but Lua is not called.
            dbmager.SetDBCtr(DBCtrlType.Type_Get, name, null, null, (AssetBundle ab) => 
            {
                if(ab == null)
                {
                    Util.Log(name + "is load Faile",true);
                    WaitToCreateList.Remove(name);
                    if (panelCur != null && panelCur.GetUIType() != 1 && !MainUiList.ContainsKey(name))
                    {
                        panelCur.Enable();
                    }
                    return;
                }
                StartCoroutine(createui(name,ab,nfun));
            }, true);
        }

        /// <summary>
        /// 创建独立物体
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="call"></param>
        public void CreateOtherObj(string strName,Action<GameObject> call)
        {
            dbmager.SetDBCtr(DBCtrlType.Type_Get, strName, null, null, (AssetBundle ab) =>
              {
                  if(ab == null)
                  {
                      Util.Log(strName + "is load Faile", true);
                      return;
                  }
                  StartCoroutine(LoadOtherObj(strName,ab,call));
              }, true);
        }

        /// <summary>
        /// 读取独立物体
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="call"></param>
        /// <returns></returns>
        private IEnumerator LoadOtherObj(string strName,AssetBundle ab, Action<GameObject> call)
        {
            if (ab == null)
            {
                if (call != null)
                {
                    call(null);
                }
                Util.Log(strName + "Load Fail", true);
                yield break;
            }
            // Unlike the other loaders, this hands the callback the loaded prefab itself rather
            // than an instance, and skips the callback when the asset is null.
            AssetBundleRequest request = ab.LoadAssetAsync<GameObject>(strName);

            yield return request;

            if (request.asset != null)
            {
                if (call != null)
                {
                    call((GameObject)request.asset);
                }
            }
            // strName is captured directly, so the timer argument is null; release follows after 2
            // seconds.
            TimerManager.Add(2.0f, (object p) =>
            {
                dbmager.RemoveBundle(strName);
            }, null);
        }

        /// <summary>
        /// 获取配置
        /// </summary>
        /// <param name="strname"></param>
        /// <returns></returns>
        public byte[] GetConfig(string strname)
        {
            if (ConfigList.ContainsKey(strname))
            {
                return ConfigList[strname];
            }
            return null;
        }

        void OnDestroy() {
            ConfigList.Clear();
            // After the configs are cleared, Unity unloads assets nothing references and a garbage
            // collection is forced.
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            Util.Log("~PanelManager was destroyed", true);
        }
    }
}
