// Stand-in for the Unity engine (UnityEngine): asset bundles, assets and the components that draw.
// Nothing is drawn; art is a blank placeholder of its name, and components hold their values.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];

        public byte[] bytes
        {
            get { return m_Bytes; }
        }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(m_Bytes); }
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Font : Object { }

    public class RuntimeAnimatorController : Object { }

    public class AudioClip : Object { }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset
        {
            get { return m_Asset; }
        }
    }

    /// <summary>A bundle is a zip archive of named entries.</summary>
    public class AssetBundle : Object
    {
        internal static List<AssetBundle> Loaded = new List<AssetBundle>();
        // Names are looked up without case, as Unity does; an asset keeps its entry's name.
        Dictionary<string, KeyValuePair<string, byte[]>> entries = new Dictionary<string, KeyValuePair<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            AssetBundle ab = new AssetBundle();
            try
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        MemoryStream ms = new MemoryStream();
                        using (Stream s = e.Open())
                            s.CopyTo(ms);
                        string strName = Path.GetFileNameWithoutExtension(e.FullName);
                        ab.entries[strName] = new KeyValuePair<string, byte[]>(strName, ms.ToArray());
                    }
                }
            }
            catch (InvalidDataException)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
                return null;
            }
            Loaded.Add(ab);
            return ab;
        }

        public Object LoadAsset(string name, Type type)
        {
            KeyValuePair<string, byte[]> entry;
            if (m_Destroyed || !entries.TryGetValue(name, out entry))
                return null;
            byte[] data = entry.Value;
            name = entry.Key;
            string key = type.Name + ":" + name;
            Object obj;
            if (assets.TryGetValue(key, out obj) && obj != null)
                return obj;
            // A request for type Object gives a TextAsset of the entry's bytes here, whereas Unity
            // gives the asset as the type it was built as.
            if (type == typeof(TextAsset) || type == typeof(Object))
                obj = new TextAsset { m_Bytes = data };
            else if (type == typeof(GameObject))
            {
                obj = Host.NewPrefab(name);
            }
            else if (type == typeof(Texture2D) || type == typeof(Texture))
                obj = new Texture2D();
            else if (type == typeof(Sprite))
                obj = new Sprite { texture = new Texture2D() };
            else
                obj = (Object)Activator.CreateInstance(type);
            obj.name = name;
            assets[key] = obj;
            return obj;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            AssetBundleRequest req = new AssetBundleRequest();
            // The asset is loaded during this call, unlike Unity, which loads it in the
            // background.
            req.m_Asset = LoadAsset<T>(name);
            req.m_DoneFrame = Time.frameCount + 1;
            return req;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            List<T> list = new List<T>();
            // Every entry is loaded as T, so each comes back as a T, whereas Unity returns only
            // the assets that already are of type T.
            foreach (string name in entries.Keys)
                list.Add(LoadAsset<T>(name));
            return list.ToArray();
        }

        /// <summary>Releases the data; with unloadAllLoadedObjects the assets made from it too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object obj in assets.Values)
                    Scene.DoDestroy(obj);
            }
            assets.Clear();
            entries.Clear();
            Loaded.Remove(this);
            m_Destroyed = true;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];

        public int vertexCount
        {
            get { return vertices.Length; }
        }

        internal Mesh Copy()
        {
            Mesh copy = new Mesh();
            copy.name = name;
            copy.vertices = (Vector3[])vertices.Clone();
            copy.triangles = (int[])triangles.Clone();
            copy.uv = (Vector2[])uv.Clone();
            copy.colors = (Color[])colors.Clone();
            return copy;
        }

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
            colors = new Color[0];
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        [NonSerialized] bool m_Owned;

        /// <summary>As in Unity, the first read gives this filter its own copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (!m_Owned)
                {
                    m_Mesh = m_Mesh == null ? new Mesh() : m_Mesh.Copy();
                    m_Owned = true;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_Owned = true;
            }
        }
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider { }

    public class Animator : Behaviour
    {
        string strState = string.Empty;

        /// <summary>
        /// The layer index is ignored, and the state changes as soon as Play is called; in Unity,
        /// Play takes effect at the next update, and IsName also matches the full "Layer.State"
        /// path.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(strState);
        }

        public void Play(string stateName)
        {
            strState = stateName;
        }
    }

    public struct AnimatorStateInfo
    {
        string strName;

        internal AnimatorStateInfo(string name)
        {
            strName = name;
        }

        public bool IsName(string name)
        {
            return strName == name;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool mute;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop is called, whereas Unity clears it when a clip that does
        /// not loop reaches its end.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 640f;
        public Rect rect = new Rect(0, 0, 1, 1);

        /// <summary>Screen pixels through the viewport, the orthographic size and the position.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 vScreen)
        {
            // Only an unrotated orthographic camera is modelled, since the transform's rotation is
            // ignored; for example, with a 720×1280 screen, the full rect and size 640, fUnit is
            // 1, so screen (0,0) maps to the camera position plus (-360,-640).
            float fPixW = rect.width * Screen.width, fPixH = rect.height * Screen.height;
            float fCenterX = rect.x * Screen.width + fPixW / 2, fCenterY = rect.y * Screen.height + fPixH / 2;
            float fUnit = 2 * orthographicSize / fPixH;
            Vector3 vPos = transform.position;
            return new Vector3(vPos.x + (vScreen.x - fCenterX) * fUnit, vPos.y + (vScreen.y - fCenterY) * fUnit, vPos.z + vScreen.z);
        }
    }
}
