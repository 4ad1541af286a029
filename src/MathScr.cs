using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 地图计算：cells, pieces and positions of the world map.
/// </summary>
public static class MathScr
{
    public static string[] IdleAnimaArray;

    /// <summary>
    /// The idle clip of each direction 0 to 4; directions 5 and above play them mirrored.
    /// </summary>
    public static void InitAnimaHash()
    {
        IdleAnimaArray = new string[5];
        for (int i = 0; i < 5; i++)
        {
            IdleAnimaArray[i] = "idle" + i;
        }
    }

    public static Vector3 CacluateVectorByBuild(int nX, int nY, float fW, float fH, Vector3 vOrignal)
    {
        throw new NotImplementedException();
    }

    public static void CacluateBuildPos(Vector3 vPos, Vector3 vOrignal, float fW, float fH, out int nX, out int nY)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// 格子键值：y * 512 + x, the key of CacheManager's entries.
    /// </summary>
    public static int CoverArrayPosToPos(int nMaxX, int nMaxY, int nX, int nY)
    {
        return nY * 512 + nX;
    }

    public static void GetMapArrayPos(Vector3 vPos, Vector3 vOrignal, out int nX, out int nY)
    {
        throw new NotImplementedException();
    }

    public static void GetArrayPos(Vector3 vPos, Vector3 vMapSize, float fW, float fH, out int nX, out int nY)
    {
        throw new NotImplementedException();
    }

    public static bool GetBuildPos(float fW, float fH, int nIndex, int nMaxX, int nMaxY, Vector3 vMapPos, Vector3[] vList, out Vector3 vBuildPos, out int nCount)
    {
        throw new NotImplementedException();
    }

    public static bool IsInRect(Vector3[] vRect, Vector3 vPt, float fSize)
    {
        throw new NotImplementedException();
    }

    public static int GetCrossPt(Vector3[] vRect, Vector3 vSrc, Vector3 vDest, out Vector3[] vCross)
    {
        throw new NotImplementedException();
    }

    public static float easeOutQuad(float fStart, float fEnd, float fValue)
    {
        throw new NotImplementedException();
    }

    public static ushort ByteToUshort(byte[] data, int nIndex)
    {
        throw new NotImplementedException();
    }

    public static int ByteToInt(byte[] data, int nIndex)
    {
        throw new NotImplementedException();
    }

    public static void PareseRecordNumToIndex(byte nType, ref int[] nTypeList)
    {
        throw new NotImplementedException();
    }

    public static void SetUVByIndex(Vector2[] pv, int[] nTypeList, ref Vector2[] vUV)
    {
        throw new NotImplementedException();
    }
}
