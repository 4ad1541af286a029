using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LuaFramework
{
    /// <summary>
    /// 城市管理：the city ground under Canvas/CityMap/Map, its scenery animations, the camera moves
    /// and the building table that Lua sends.
    /// </summary>
    public class CityManager : Base
    {
        private Hashtable BuildHash;
        private bool bCreate = false;
        private List<Image> GroundList = new List<Image>();
        private Transform citytrans;

        private Transform CityTrans
        {
            get
            {
                if (citytrans == null)
                {
                    citytrans = Util.Get<Transform>(gamemager.GUIRoot, "Canvas/CityMap");
                }
                return citytrans;
            }
        }

        public bool IsCreateCity
        {
            get { return bCreate; }
        }

        /// <summary>
        /// 铺城市地面：nX * nY pictures of nW * nH from bundle strAB, named strAB_index, row by row
        /// from the top left, centred on the map.
        /// </summary>
        public void SetMapData(string strAB, int nX, int nY, int nW, int nH)
        {
            Transform map = CityTrans.Find("Map");
            CityTrans.gameObject.SetActive(true);
            if (!bCreate)
            {
                for (int i = 0; i < nX * nY; i++)
                {
                    GameObject obj = new GameObject(strAB + "_" + i);
                    obj.transform.SetParent(map, false);
                    obj.transform.SetAsFirstSibling();
                    obj.transform.localPosition = new Vector3((i % nX - (nX - 1) * 0.5f) * nW, ((nY - 1) * 0.5f - i / nX) * nH, 0);
                    Image image = obj.AddComponent<Image>();
                    image.rectTransform.sizeDelta = new Vector2(nW, nH);
                    GroundList.Add(image);
                }
            }
            for (int i = 0; i < GroundList.Count; i++)
            {
                imagemager.LoadImage2(strAB, GroundList[i].name, GroundList[i]);
            }
            bCreate = true;
            StartAllAnima();
        }

        public void ExitCity()
        {
            CityTrans.gameObject.SetActive(false);
        }

        /// <summary>
        /// 离开城市时停止场景动画
        /// </summary>
        public void ExitAnima()
        {
            StopAllAnima();
        }

        public void ReSetCity()
        {
            StopAllCoroutines();
            for (int i = 0; i < GroundList.Count; i++)
            {
                Destroy(GroundList[i].gameObject);
            }
            GroundList.Clear();
            bCreate = false;
            BuildHash = null;
            CityTrans.gameObject.SetActive(false);
        }

        /// <summary>
        /// 语言切换：each building's name label (a Text named "name" on the building, which is named
        /// by its key in the building table) shows the name Lua gives for its type.
        /// </summary>
        public void RefreshBuild()
        {
            if (BuildHash == null)
            {
                return;
            }
            foreach (DictionaryEntry item in BuildHash)
            {
                Hashtable build = item.Value as Hashtable;
                Text name = Util.Get<Text>(CityTrans, "Map/Build/" + item.Key + "/name");
                if (build == null || name == null)
                {
                    continue;
                }
                object[] res = Util.CallGlobalMethod("getMapBuildName", build["type"]);
                if (res != null && res.Length > 0)
                {
                    name.text = Convert.ToString(res[0]);
                }
            }
        }

        public void StopAllAnima()
        {
            foreach (SceneAnima anima in CityTrans.GetComponentsInChildren<SceneAnima>(true))
            {
                anima.PauseAnima();
            }
        }

        public void StartAllAnima()
        {
            foreach (SceneAnima anima in CityTrans.GetComponentsInChildren<SceneAnima>(true))
            {
                if (anima.IsPause())
                {
                    anima.ResumeAnima();
                }
            }
        }

        /// <summary>
        /// 镜头移动：the scene camera reaches vPos (x and y) after fTime.
        /// </summary>
        public void SetAutoMove(Vector3 vPos, float fTime)
        {
            Transform camera = gamemager.SceneCamera.transform;
            vPos.z = camera.position.z;
            iTween.Stop(camera.gameObject);
            iTween.MoveTo(camera.gameObject, iTween.Hash("position", vPos, "time", fTime, "islocal", false));
        }

        /// <summary>
        /// 移动到建筑：the building is the child of Map/Build named by its position.
        /// </summary>
        public void MoveToBuild(int nPos, float fTime)
        {
            Transform build = Util.Get<Transform>(CityTrans, "Map/Build/" + nPos);
            if (build == null)
            {
                Util.Log("City build " + nPos + " is null", true);
                return;
            }
            SetAutoMove(build.position, fTime);
        }

        /// <summary>
        /// 引导点击建筑：the building's button is clicked after fTime.
        /// </summary>
        public void GuideToClickBuild(GameObject obj, float fTime)
        {
            StartCoroutine(ClickBuild(obj, fTime));
        }

        private IEnumerator ClickBuild(GameObject obj, float fTime)
        {
            yield return new WaitForSeconds(fTime);
            Button btn = obj == null ? null : obj.GetComponent<Button>();
            if (btn != null)
            {
                btn.onClick.Invoke();
            }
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
