using System;
using UnityEngine;
using UnityEngine.UI;

namespace LuaFramework
{
    public class ImageManger : Base
    {
        public void LoadImage2(string strAB, string strPic, Image image, Action<object[]> call = null)
        {
            throw new NotImplementedException();
        }

        public void LoadImageAb(string strAB, string strPic, Action call = null)
        {
            throw new NotImplementedException();
        }

        public void LoadDependImage(string strAB, Action call)
        {
            throw new NotImplementedException();
        }

        public void LoadTexture(string strName, Material material, Action call)
        {
            throw new NotImplementedException();
        }

        public void ClearAllUiPic()
        {
            throw new NotImplementedException();
        }
    }
}
