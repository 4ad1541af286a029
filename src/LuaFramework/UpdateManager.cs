using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LuaFramework
{
    public class UpdateManager : Base
    {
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

        public void GetLocalVersion()
        {
            throw new NotImplementedException();
        }

        public void CloseGateWaySocket()
        {
            throw new NotImplementedException();
        }

        public IEnumerator GetLuaDataFormSeverByBuildModel()
        {
            throw new NotImplementedException();
        }

        public void StartUpdateByHash(Hashtable hash)
        {
            throw new NotImplementedException();
        }
    }
}
