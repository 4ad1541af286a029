using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 地图计算：cells, pieces and positions of the world map. A cell (x, y) is column x and row y of
/// the diamond grid: rows are fH/2 apart, even rows sit fW/2 right of odd rows, and a 720 × 1280
/// piece holds 5 columns × 36 rows, the layout of MapManager.CreateTriangle.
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

    private static float RowOffset(int nY, float fW)
    {
        return (nY % 2 + 2) % 2 == 0 ? fW : fW * 0.5f;
    }

    /// <summary>
    /// 格子中心：the centre of cell (nX, nY) from the map's top-left corner vOrignal.
    /// </summary>
    public static Vector3 CacluateVectorByBuild(int nX, int nY, float fW, float fH, Vector3 vOrignal)
    {
        return new Vector3(vOrignal.x + fW * nX + RowOffset(nY, fW), vOrignal.y - fH * 0.5f * (nY + 1), 0f);
    }

    /// <summary>
    /// 位置所在格子：the cell whose diamond holds vPos, kept inside the 512 × 512 grid.
    /// </summary>
    public static void CacluateBuildPos(Vector3 vPos, Vector3 vOrignal, float fW, float fH, out int nX, out int nY)
    {
        float fRow = (vOrignal.y - vPos.y) / (fH * 0.5f) - 1f;
        int nRow = Mathf.FloorToInt(fRow);
        nX = 0;
        nY = 0;
        float fBest = float.MaxValue;
        for (int j = nRow; j <= nRow + 1; j++)
        {
            int n = Mathf.RoundToInt((vPos.x - vOrignal.x - RowOffset(j, fW)) / fW);
            Vector3 vCenter = CacluateVectorByBuild(n, j, fW, fH, vOrignal);
            float fDis = Mathf.Abs(vPos.x - vCenter.x) / (fW * 0.5f) + Mathf.Abs(vPos.y - vCenter.y) / (fH * 0.5f);
            if (fDis < fBest)
            {
                fBest = fDis;
                nX = n;
                nY = j;
            }
        }
        nX = Mathf.Clamp(nX, 0, 511);
        nY = Mathf.Clamp(nY, 0, 511);
    }

    /// <summary>
    /// 格子键值：y * 512 + x, the key of CacheManager's entries.
    /// </summary>
    public static int CoverArrayPosToPos(int nMaxX, int nMaxY, int nX, int nY)
    {
        return nY * 512 + nX;
    }

    /// <summary>
    /// 所在地图块：the piece that holds vPos; a point on a border belongs to the piece left of or
    /// above it, as the cells drawn on a border do.
    /// </summary>
    public static void GetMapArrayPos(Vector3 vPos, Vector3 vOrignal, out int nX, out int nY)
    {
        nX = Mathf.CeilToInt((vPos.x - vOrignal.x) / 720f) - 1;
        nY = Mathf.CeilToInt((vOrignal.y - vPos.y) / 1280f) - 1;
    }

    /// <summary>
    /// The piece of fW × fH that holds vPos, on a map of vMapSize centred on the origin.
    /// </summary>
    public static void GetArrayPos(Vector3 vPos, Vector3 vMapSize, float fW, float fH, out int nX, out int nY)
    {
        nX = Mathf.CeilToInt((vPos.x + vMapSize.x * 0.5f) / fW) - 1;
        nY = Mathf.CeilToInt((vMapSize.y * 0.5f - vPos.y) / fH) - 1;
    }

    /// <summary>
    /// The hit diamond nIndex of the whole map's cells (nMaxX columns per row) to the position of
    /// its building, and the count that MapManager turns into the cell: two counts a row, so that
    /// count / nMaxX / 2 is the row and count % nMaxX the column.
    /// </summary>
    public static bool GetBuildPos(float fW, float fH, int nIndex, int nMaxX, int nMaxY, Vector3 vMapPos, Vector3[] vList, out Vector3 vBuildPos, out int nCount)
    {
        int nX = nIndex % nMaxX;
        int nY = nIndex / nMaxX;
        nCount = nY * 2 * nMaxX + nX;
        // The diamond's centre is halfway between its top and bottom points.
        vBuildPos = new Vector3(vMapPos.x + vList[0].x, vMapPos.y + (vList[0].y + vList[2].y) * 0.5f, 0f);
        return nY < nMaxY;
    }

    /// <summary>
    /// 点是否在四边形内：vRect are the four corners in order (either way round); fSize is the cell
    /// size of the caller and does not change the test.
    /// </summary>
    public static bool IsInRect(Vector3[] vRect, Vector3 vPt, float fSize)
    {
        bool bPos = false;
        bool bNeg = false;
        for (int i = 0; i < 4; i++)
        {
            Vector3 a = vRect[i];
            Vector3 b = vRect[(i + 1) % 4];
            float fCross = (b.x - a.x) * (vPt.y - a.y) - (b.y - a.y) * (vPt.x - a.x);
            bPos |= fCross > 0;
            bNeg |= fCross < 0;
        }
        return !(bPos && bNeg);
    }

    /// <summary>
    /// 线段与矩形的交点：the points where vSrc-vDest crosses the edges of vRect, and their count.
    /// </summary>
    public static int GetCrossPt(Vector3[] vRect, Vector3 vSrc, Vector3 vDest, out Vector3[] vCross)
    {
        List<Vector3> list = new List<Vector3>();
        for (int i = 0; i < 4; i++)
        {
            Vector3 a = vRect[i];
            Vector3 b = vRect[(i + 1) % 4];
            float fDen = (vDest.x - vSrc.x) * (b.y - a.y) - (vDest.y - vSrc.y) * (b.x - a.x);
            if (fDen == 0)
            {
                continue;
            }
            float t = ((a.x - vSrc.x) * (b.y - a.y) - (a.y - vSrc.y) * (b.x - a.x)) / fDen;
            float u = ((a.x - vSrc.x) * (vDest.y - vSrc.y) - (a.y - vSrc.y) * (vDest.x - vSrc.x)) / fDen;
            if (t >= 0 && t <= 1 && u >= 0 && u <= 1)
            {
                list.Add(vSrc + (vDest - vSrc) * t);
            }
        }
        vCross = list.ToArray();
        return vCross.Length;
    }

    public static float easeOutQuad(float fStart, float fEnd, float fValue)
    {
        fEnd -= fStart;
        return -fEnd * fValue * (fValue - 2) + fStart;
    }

    public static ushort ByteToUshort(byte[] data, int nIndex)
    {
        return BitConverter.ToUInt16(data, nIndex);
    }

    public static int ByteToInt(byte[] data, int nIndex)
    {
        return BitConverter.ToInt32(data, nIndex);
    }

    /// <summary>
    /// 记录转顶点顺序：for each diamond corner (top, left, bottom, right) the tile point it shows.
    /// Bits 0-1 of nType turn the tile by quarter turns, bit 2 mirrors it left to right.
    /// </summary>
    public static void PareseRecordNumToIndex(byte nType, ref int[] nTypeList)
    {
        int nTurn = nType & 3;
        bool bMirror = (nType & 4) != 0;
        for (int k = 0; k < 4; k++)
        {
            int nCorner = bMirror ? (4 - k) % 4 : k;
            nTypeList[k] = (nCorner + nTurn) % 4;
        }
    }

    /// <summary>
    /// The six vertex UVs of a cell (top, bottom, left, top, right, bottom) from its tile points.
    /// </summary>
    public static void SetUVByIndex(Vector2[] pv, int[] nTypeList, ref Vector2[] vUV)
    {
        Vector2 vTop = pv[nTypeList[0]];
        Vector2 vLeft = pv[nTypeList[1]];
        Vector2 vBottom = pv[nTypeList[2]];
        Vector2 vRight = pv[nTypeList[3]];
        vUV[0] = vTop;
        vUV[1] = vBottom;
        vUV[2] = vLeft;
        vUV[3] = vTop;
        vUV[4] = vRight;
        vUV[5] = vBottom;
    }
}
