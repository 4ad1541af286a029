/*
 * Builds a flat strip mesh, 1280 by 20 units, made of 64 cells of 20 by 20, then scrolls the
 * texture inside each cell every frame so that it wraps around. Awake builds the vertices and UVs
 * once. Update advances an offset by 20 units per second, wrapping at 20, and RefreshMesh rebuilds
 * each cell from the 12-vertex template in vOriganPos and vOrignalUV. Each cell is drawn as two
 * quads whose shared edge sits fX units left of the cell's right edge: the left quad shows texture
 * u from fX/20 to 1, and the right quad shows u from 0 to fX/20.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 雷电类裁剪特效
/// 20160916
/// </summary>
public class LinaAnima : MonoBehaviour
{

    private MeshFilter filter;//面片
    private float fXOffset;
    private float fUVoffset;

    /// <summary>
    /// Template for one cell: 12 vertices read in order as 4 triangles. At rest the last two
    /// triangles are degenerate, because two of their corners coincide on the cell's right edge.
    /// </summary>
    private Vector2[] vOrignalUV = new Vector2[12];
    private Vector3[] vOriganPos = new Vector3[12];
    private List<Vector3> VecList = new List<Vector3>();
    private List<Vector2> UVList = new List<Vector2>();
    private List<int> IndexList = new List<int>();

    // Use this for initialization
    void Awake()
    {
        TestInfoOut.SetOutInfo("Start Create Line!!!!!!!!!!!!!!", false);
        CreateTriangle(this.transform);
        
    }


    /// <summary>
    /// 生成子模块
    /// </summary>
    /// <param name="MeshTrans"></param>
    void CreateTriangle( Transform MeshTrans)
    {
        if (MeshTrans == null)
            return;
        // Uses the object's MeshFilter, adding one if there is none.
        filter = MeshTrans.GetComponent<MeshFilter>();
        if (filter == null)
            filter = MeshTrans.gameObject.AddComponent<MeshFilter>();
        VecList.Clear();
        UVList.Clear();
        IndexList.Clear();
        //计算有多少个片
        float Width = 1280.0f;
        float Height = 20.0f;

        float fHalfWidth = Width/2.0f;
        float fHalfHeight = Height / 2.0f;


        for (int i = 0; i < 12; i++)
            vOriganPos[i] = Vector3.zero;
        //begin 1
        vOriganPos[0].x = -fHalfWidth;
        vOriganPos[0].y = fHalfHeight;
        vOriganPos[1].x = -fHalfWidth + 20.0f;
        vOriganPos[1].y = -fHalfHeight;
        vOriganPos[2].x = -fHalfWidth;
        vOriganPos[2].y = -fHalfHeight;
        //end 1
        //begin 2
        vOriganPos[3] = vOriganPos[0];
        vOriganPos[4].x = -fHalfWidth+20.0f;
        vOriganPos[4].y = fHalfHeight;
        vOriganPos[5] = vOriganPos[1];
        ///end 2

        ///begin 3
        vOriganPos[6] = vOriganPos[4];
        vOriganPos[7] = vOriganPos[1];
        ///end 3

        //begin 4
        vOriganPos[8] = vOriganPos[1];
        vOriganPos[9] = vOriganPos[4];
        //end 4

        //begin 5
        vOriganPos[10] = vOriganPos[4];
        vOriganPos[11] = vOriganPos[1];
        //end 5


        vOrignalUV[0] = new Vector2(0, 1);
        vOrignalUV[1] = new Vector2(1, 0);
        vOrignalUV[2] = new Vector2(0, 0);

        vOrignalUV[3] = new Vector2(0, 1);
        vOrignalUV[4] = new Vector2(1, 1);
        vOrignalUV[5] = new Vector2(1, 0);

        vOrignalUV[6] = vOrignalUV[0];
        vOrignalUV[7] = vOrignalUV[1];

        vOrignalUV[8] = vOrignalUV[2];
        vOrignalUV[9] = vOrignalUV[3];

        vOrignalUV[10] = vOrignalUV[4];
        vOrignalUV[11] = vOrignalUV[5];
        
        // 1280 / 20 gives 64 cells, each shifted 20 units further along x, for 768 vertices in
        // total.
        int nCount = (int)Width / 20;
        float fOffsetXs= 0.0f;
        for (int i = 0; i < nCount; i++)
        {
            Vector3[] vPos = new Vector3[12];
            for(int j=0;j<12;j++)
                vPos[j] = Vector3.zero;

            vPos[0] = vOriganPos[0];
            vPos[0].x +=fOffsetXs;
            vPos[1] = vOriganPos[1];
            vPos[1].x += fOffsetXs;
            vPos[2] = vOriganPos[2];
            vPos[2].x += fOffsetXs;
            vPos[3] = vOriganPos[3];
            vPos[3].x += fOffsetXs;
            vPos[4] = vOriganPos[4];
            vPos[4].x += fOffsetXs;
            vPos[5] = vOriganPos[5];
            vPos[5].x += fOffsetXs;
            vPos[6] = vOriganPos[6];
            vPos[6].x += fOffsetXs;
            vPos[7] = vOriganPos[7];
            vPos[7].x += fOffsetXs;
            vPos[8] = vOriganPos[8];
            vPos[8].x += fOffsetXs;
            vPos[9] = vOriganPos[9];
            vPos[9].x += fOffsetXs;
            vPos[10] = vOriganPos[10];
            vPos[10].x += fOffsetXs;
            vPos[11] = vOriganPos[11];
            vPos[11].x += fOffsetXs;
            fOffsetXs += 20.0f;
            for(int k=0;k< 12;k++)
            {
                VecList.Add(vPos[k]);
                UVList.Add(vOrignalUV[k]);
            }
        }

        //将顶点转换为数组
        Vector3[] vec = new Vector3[VecList.Count];
        for (int i = 0; i < VecList.Count; i++)
            vec[i] = VecList[i];
        // Triangles use the vertices in order, so triangle n is vertices 3n to 3n+2, and the
        // template's order decides the winding.
        int[] indexs = new int[VecList.Count];
        for (int i = 0; i < VecList.Count; i++)
            indexs[i] = i;
        //将UV转为数组
        Vector2[] uv = new Vector2[UVList.Count];
        for (int i = 0; i < UVList.Count; i++)
            uv[i] = UVList[i];

        // Vertices are assigned before triangles because Unity rejects triangle indices beyond the
        // current vertex count.
        filter.mesh.vertices = vec;
        filter.mesh.triangles = indexs;
        filter.mesh.uv = uv;
        TestInfoOut.SetOutInfo(" Create Line!!!!!!!!!!!!!!", false);
    }

    /// <summary>
    /// Rebuilds every cell from the template on each call, so shifts never accumulate. With fX = 5,
    /// u = 0.25: the split edge sits 15 units from the cell's left, the left part samples u 0.25 to
    /// 1 and the right part u 0 to 0.25. The texture therefore appears shifted 5 units toward -x,
    /// with the overflow re-entering at the right.
    /// </summary>
    private void RefreshMesh( float fX)
    {
        VecList.Clear();
        UVList.Clear();
        IndexList.Clear();
        fUVoffset = fX / 20.0f;
        float fOffset = 0.0f;
        // Unity returns these arrays as copies, so they are edited and then assigned back below.
        Vector3[] vPos = filter.mesh.vertices;
        Vector2[] vUv = filter.mesh.uv;

        for(int i=0;i<  vPos.Length; i+=12)
        {
            for (int j = 0; j < 12; j++)
            {
                vPos[i+j] = vOriganPos[j];
                vPos[i + j].x += fOffset;
                vUv[i + j] = vOrignalUV[j];
            }
              
            fOffset += 20.0f;
            // Vertices 1, 4, 5, 6, 8 and 9 form the split edge; moving them by fX narrows the left
            // quad to 20 - fX and widens the right quad to fX.
            vPos[i + 1].x -= fX;
            vPos[i+4].x -= fX;
            vPos[i+5].x -= fX;
            vPos[i+6].x -= fX;
            vPos[i + 8].x -= fX;
            vPos[i + 9].x -= fX;

            // Adding u and clamping to 1 gives the left quad u..1; vertices whose base x is
            // already 1 stay at 1.
            vUv[i ].x += fUVoffset;
            vUv[i].x = vUv[i].x > 1.0f ? 1.0f : vUv[i].x;
            vUv[i + 1].x += fUVoffset;
            vUv[i + 1].x = vUv[i + 1].x > 1.0f ? 1.0f : vUv[i + 1].x;
            vUv[i + 2].x += fUVoffset;
            vUv[i + 2].x = vUv[i + 2].x > 1.0f ? 1.0f : vUv[i + 2].x;
            vUv[i + 3].x += fUVoffset;
            vUv[i + 3].x = vUv[i + 3].x > 1.0f ? 1.0f : vUv[i + 3].x;
            vUv[i + 4].x += fUVoffset;
            vUv[i + 4].x = vUv[i + 4].x > 1.0f ? 1.0f : vUv[i + 4].x;
            vUv[i + 5].x += fUVoffset;
            vUv[i + 5].x = vUv[i + 5].x > 1.0f ? 1.0f : vUv[i + 5].x;
            
            // The right quad's right-edge corners take x = u, while its left-edge corners keep 0
            // from the template.
            vUv[i +10].x = fUVoffset;
            vUv[i + 11].x = fUVoffset;

            vUv[i + 7].x = fUVoffset;
        }
       
      
        filter.mesh.vertices = vPos;
        filter.mesh.uv = vUv;
    }
	// Update is called once per frame
	void Update () {
        if (filter == null)
            return;
        // The wrap check comes before the increment, so a value of exactly 20 is drawn for one
        // frame before the cycle restarts at 0.
        fXOffset = fXOffset >= 20.0f ? 0.0f : fXOffset;
        // 20 units per second across a 20-unit cell gives one full scroll per second.
        fXOffset += 20.0f * Time.deltaTime ;
        // Values near or past 20 snap to exactly 20, so the last frame of a cycle draws the
        // wrapped strip at full cell width.
        if (20.0f - fXOffset < 0.01f)
            fXOffset = 20.0f;
        RefreshMesh(fXOffset);

       
    }
}
