using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene and the Resources prefabs, built in code because engine scenes are not written: only
/// the objects that the code finds by path, name or tag, with the components that it reads.
/// </summary>
public static class GameScene
{
    static GameObject Node(Transform parent, string strName, params Type[] comps)
    {
        GameObject go = new GameObject(strName);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        foreach (Type t in comps)
        {
            go.AddComponent(t);
        }
        return go;
    }

    static GameObject Tagged(GameObject go, string strTag)
    {
        go.tag = strTag;
        return go;
    }

    /// <summary>
    /// Builds the scene and registers the prefabs; returns the object that Main goes on.
    /// </summary>
    public static GameObject Build()
    {
        GameObject root = Tagged(Node(null, "GUIRoot"), "GUIRoot");
        Transform canvas = Node(root.transform, "Canvas", typeof(Canvas), typeof(GraphicRaycaster)).transform;
        Tagged(Node(canvas, "GuiCamera", typeof(Camera)), "GuiCamera");
        Transform build = Node(Node(Node(canvas, "WorldMap").transform, "Map").transform, "Build").transform;
        Node(build, "March");
        Node(Node(canvas, "CityMap").transform, "Map");
        Transform canvas1 = Node(root.transform, "Canvas1").transform;
        Transform ip = Node(canvas1, "ip").transform;
        Node(ip, "Text", typeof(Text));
        ip.gameObject.SetActive(false);
        GameObject guicamera = Node(canvas1, "GuiCamera1", typeof(Camera));
        Transform cover = Node(guicamera.transform, "Cover", typeof(Image), typeof(BoxCollider)).transform;
        Node(cover, "Up");
        Node(cover, "Down", typeof(Image));
        Transform loading = Node(cover, "loading").transform;
        Node(loading, "Text", typeof(Text));
        Node(loading, "loginbtn", typeof(Image), typeof(Button));
        Node(loading, "process", typeof(Slider));
        foreach (string strName in new string[] { "MainRoot", "OtherRoot", "BottomRoot", "LoginRoot", "GuideRoot" })
        {
            Node(guicamera.transform, strName);
        }
        Node(guicamera.transform, "BeAtk").SetActive(false);
        Node(guicamera.transform, "Trade").SetActive(false);
        Node(root.transform, "Canvas2");
        Tagged(Node(null, "LineRoot"), "LineRoot");

        GameObject msgbox = Host.NewPrefab("loading_tips");
        Node(msgbox.transform, "Text", typeof(Text));
        GameObject retry = Node(msgbox.transform, "blue_retry", typeof(Image), typeof(Button));
        Node(retry.transform, "Text", typeof(Text));
        msgbox.AddComponent<LocalMsgBox>();
        msgbox.SetActive(false);
        Host.RegisterResource("loading_tips", msgbox);
        GameObject wait = Host.NewPrefab("WaitPanel");
        wait.AddComponent<WaitPanel>();
        Host.RegisterResource("WaitPanel", wait);
        Host.RegisterResource("ComingSoon", new Font { name = "ComingSoon" });

        return Tagged(Node(null, "Main"), "Main");
    }
}
