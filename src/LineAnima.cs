using System;
using UnityEngine;
using LuaFramework;

/// <summary>
/// 行军线动画：the component of the WarLine prefab.
/// </summary>
public class LineAnima : MonoBehaviour
{
    public void SetLineData(Vector3 vSrc, Vector3 vDest, Transform camera, MarchManager mager, int nLineType)
    {
        throw new NotImplementedException();
    }

    public WarMarchData GetMarchDataByBindid(int nBindID)
    {
        throw new NotImplementedException();
    }

    public void ResetFlag()
    {
        throw new NotImplementedException();
    }

    public void CheckMarch()
    {
        throw new NotImplementedException();
    }

    public bool CheckIsNull()
    {
        throw new NotImplementedException();
    }

    public bool IsMoveEnd()
    {
        throw new NotImplementedException();
    }

    public bool IsLineAct()
    {
        throw new NotImplementedException();
    }

    public void CaclutPos()
    {
        throw new NotImplementedException();
    }

    public void RepeatLineAnima()
    {
        throw new NotImplementedException();
    }

    public void HideMe()
    {
        throw new NotImplementedException();
    }

    public void DestroyME()
    {
        throw new NotImplementedException();
    }
}
