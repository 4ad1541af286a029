/*
 * Loads picture bundles from the database through the bundle path of dbmager.SetDBCtr and applies
 * sprites or textures from them. It records each bundle name it loaded, so that ClearAllUiPic can
 * unload them all together. The callbacks run once the bundle lookup is done. LoadImage2 skips its
 * callback when the bundle is missing, but the other loaders still call theirs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LuaFramework
{
    /// <summary>
    /// 图片管理：sprites and textures from the picture bundles in the database.
    /// </summary>
    public class ImageManger : Base
    {
        /// <summary>
        /// Names of bundles loaded successfully, each kept once until ClearAllUiPic empties the
        /// list.
        /// </summary>
        private List<string> UiPicList = new List<string>();

        private void LoadBundle(string strAB, Action<AssetBundle> call)
        {
            // With bAB set, the bundle arrives through the AssetBundle callback; call still runs
            // with null when the load fails.
            dbmager.SetDBCtr(DBCtrlType.Type_Get, strAB, null, null, (AssetBundle ab) =>
            {
                if (ab == null)
                {
                    Util.Log(strAB + " is load fail!!", true);
                }
                else if (!UiPicList.Contains(strAB))
                {
                    UiPicList.Add(strAB);
                }
                call(ab);
            }, true);
        }

        /// <summary>
        /// 设置图片：sprite strPic of bundle strAB on the Image, then the call with the Image and the sprite.
        /// </summary>
        public void LoadImage2(string strAB, string strPic, Image image, Action<object[]> call = null)
        {
            LoadBundle(strAB, (AssetBundle ab) =>
            {
                if (ab == null)
                {
                    // When the bundle is missing, neither the Image nor the callback is touched.
                    return;
                }
                Sprite sprite = ab.LoadAsset<Sprite>(strPic);
                if (image != null)
                {
                    image.sprite = sprite;
                }
                if (call != null)
                {
                    call(new object[] { image, sprite });
                }
            });
        }

        public void LoadImageAb(string strAB, string strPic, Action call = null)
        {
            LoadBundle(strAB, (AssetBundle ab) =>
            {
                if (ab != null && strPic != string.Empty)
                {
                    // The sprite is loaded and its result discarded; an empty name loads only the
                    // bundle.
                    ab.LoadAsset<Sprite>(strPic);
                }
                if (call != null)
                {
                    call();
                }
            });
        }

        public void LoadDependImage(string strAB, Action call)
        {
            LoadImageAb(strAB, string.Empty, call);
        }

        public void LoadTexture(string strName, Material material, Action call)
        {
            LoadBundle(strName, (AssetBundle ab) =>
            {
                if (ab != null && material != null)
                {
                    // The texture inside the bundle must have the same name as the bundle.
                    material.mainTexture = ab.LoadAsset<Texture2D>(strName);
                }
                if (call != null)
                {
                    call();
                }
            });
        }

        /// <summary>
        /// 释放所有界面图片包
        /// </summary>
        public void ClearAllUiPic()
        {
            for (int i = 0; i < UiPicList.Count; i++)
            {
                // RemoveBundle unloads assets as well, so sprites taken from these bundles are
                // unloaded too.
                dbmager.RemoveBundle(UiPicList[i]);
            }
            UiPicList.Clear();
        }
    }
}
