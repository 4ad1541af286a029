/*
 * Builds the game's object tree and its prefabs in code. Node makes every object: it names it,
 * parents it and adds its components. Tagged sets a tag and hands the same object back, so the two
 * calls nest. Build does the work in order. It makes GUIRoot and its first Canvas, fills the
 * Canvas through BuildWorld and BuildCity, then adds PopupsWindow and Canvas1, whose second camera
 * holds the cover, the roots, the guide and the arrow. Next it registers each Resources prefab
 * with Host, CityAtk included. Last it returns a separate root-level Main object for the caller to
 * extend.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene and the Resources prefabs, built in code because engine scenes are not written: only
/// the objects that the code finds by path, name or tag, with the components that it reads.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Because the new object is returned, calls can nest: Node(Node(a, "x").transform, "y") makes
    /// the path a/x/y. Components are added in the order given, and with none the object has only
    /// its Transform.
    /// </summary>
    static GameObject Node(Transform parent, string strName, params Type[] comps)
    {
        GameObject go = new GameObject(strName);
        // A null parent leaves the object at the scene root, which is how GUIRoot, LineRoot and
        // Main are made.
        if (parent != null)
        {
            // Passing false keeps the child's local position, rotation and scale as they are
            // instead of holding its world position, so later localPosition values are relative to
            // the parent.
            go.transform.SetParent(parent, false);
        }
        foreach (Type t in comps)
        {
            go.AddComponent(t);
        }
        return go;
    }

    /// <summary>
    /// The object goes back unchanged, so one expression can both create an object and tag it.
    /// </summary>
    static GameObject Tagged(GameObject go, string strTag)
    {
        go.tag = strTag;
        return go;
    }

    /// <summary>
    /// The world map under Canvas: the piece template, the building template and the objects that
    /// MapManager and MarchManager find.
    /// </summary>
    static void BuildWorld(Transform canvas)
    {
        // This makes WorldMap under the Canvas and Map under it; every other world object hangs
        // below Map.
        Transform map = Node(Node(canvas, "WorldMap").transform, "Map").transform;
        Node(Node(map, "LandName").transform, "name", typeof(TextMesh)).SetActive(false);
        Transform build = Node(map, "Build").transform;
        Node(build, "March");
        Node(Node(build, "selpicobj").transform, "selpic", typeof(Image));
        // Build0 is the building template. All its children are added while it is active, and the
        // whole subtree is switched off once the last one is in place.
        Transform build0 = Node(build, "Build0").transform;
        Node(build0, "Build", typeof(Image));
        // This nests three levels, info/worldinfo/player, and puts the name, union and lv labels
        // under player.
        Transform player = Node(Node(Node(build0, "info").transform, "worldinfo").transform, "player").transform;
        foreach (string strName in new string[] { "name", "union", "lv" })
        {
            Node(player, strName, typeof(TextMesh));
        }
        // player.parent is worldinfo, so res lands beside player at Build0/info/worldinfo/res.
        Transform res = Node(player.parent, "res").transform;
        Node(res, "level", typeof(TextMesh));
        Node(res, "name", typeof(TextMesh));
        Transform flag = Node(build0, "flag").transform;
        Node(flag, "qi", typeof(Image));
        Node(flag, "qigan", typeof(Image));
        Transform textbg = Node(build0, "text_bg").transform;
        foreach (string strName in new string[] { "player_bg", "res_bg", "npc_bg" })
        {
            Node(textbg, strName, typeof(Image));
        }
        // The hp bar is an Image with a child Image named tiao.
        Node(Node(build0, "hp", typeof(Image)).transform, "tiao", typeof(Image));
        Node(build0, "status", typeof(Image));
        Node(Node(build0, "captivestatus_bg", typeof(Image)).transform, "captivestatus_icon", typeof(Image));
        // Only the template root is switched off; its children stay active themselves, so a copy
        // shows them once the copy is activated.
        build0.gameObject.SetActive(false);
        // Each of the three SafetyCover children is hidden on its own, while SafetyCover itself
        // stays active.
        Transform cover = Node(map, "SafetyCover").transform;
        foreach (string strName in new string[] { "fire", "CoverObj", "Smoke" })
        {
            Node(cover, strName).SetActive(false);
        }
        // SceneObj holds a hidden child that is also named SceneObj, so the path is
        // Map/SceneObj/SceneObj, next to a visible GoverObj.
        Transform scene = Node(map, "SceneObj").transform;
        Node(scene, "SceneObj", typeof(Image)).SetActive(false);
        Node(scene, "GoverObj", typeof(Image));
        Node(map, "board");
        // The path is Map/MapTrans/Code with a Plane child that has a MeshFilter; Code is switched
        // off after Plane is added.
        Transform code = Node(Node(map, "MapTrans").transform, "Code").transform;
        Node(code, "Plane", typeof(MeshFilter));
        code.gameObject.SetActive(false);
    }

    /// <summary>
    /// The novice guide's GuideRoot: its cover, message, portrait, frame and finger.
    /// </summary>
    static void BuildGuide(Transform guicamera)
    {
        // GuideRoot goes under the second camera and is tagged GuideRoot.
        GameObject guide = Tagged(Node(guicamera, "GuideRoot"), "GuideRoot");
        // The cover takes an Image, a BoxCollider and a Button, all on one object.
        Transform cover = Node(guide.transform, "GuideCover", typeof(Image), typeof(BoxCollider), typeof(Button)).transform;
        Transform bg = Node(Node(cover, "Msg").transform, "bg").transform;
        Node(Node(bg, "name").transform, "Text", typeof(Text));
        Node(bg, "ChatText", typeof(Text), typeof(TypeWriteText));
        // The portrait sits at local (-250, -400, 0) inside the cover.
        Node(cover, "player1", typeof(Image)).transform.localPosition = new Vector3(-250, -400, 0);
        Node(cover, "kuang", typeof(Image), typeof(Button));
        Node(cover, "Finger", typeof(Image));
        // Only the cover is hidden; the skip button is a sibling of the cover, not a child, so it
        // stays visible.
        cover.gameObject.SetActive(false);
        // The skip button is made as a child of GuideRoot, and its Button goes straight into the
        // btn field of the NoviceGuideCtr just added.
        guide.AddComponent<NoviceGuideCtr>().btn = Node(guide.transform, "skip", typeof(Image), typeof(Button)).GetComponent<Button>();
    }

    /// <summary>
    /// The city under Canvas: the building slots, each named by its position, and the scenery
    /// animation groups that CityManager pauses and resumes.
    /// </summary>
    static void BuildCity(Transform canvas)
    {
        Transform citymap = Node(Node(canvas, "CityMap").transform, "Map").transform;
        Transform build = Node(citymap, "Build").transform;
        // Slot objects are named by their position numbers, so the building at position 102 is
        // found at Map/Build/102, the path that MoveToBuild builds.
        int[] posArray = new int[] { 101, 102, 103 };
        for (int i = 0; i < posArray.Length; i++)
        {
            Transform slot = Node(build, posArray[i].ToString(), typeof(Image), typeof(Button)).transform;
            // Slots step 400 right and 300 down: i=0 gives (-400, 300), i=1 gives (0, 0), i=2
            // gives (400, -300).
            slot.localPosition = new Vector3(-400 + i * 400, 300 - i * 300, 0);
            Node(slot, "name", typeof(Text));
        }
        Transform anima = Node(citymap, "Anima").transform;
        foreach (string strName in new string[] { "other", "solider_an" })
        {
            // Each group path is Anima/<name>/CommonAnima with an "anima" child that has an
            // Animator and an Image; CommonAnima is added after that child exists.
            GameObject group = Node(Node(anima, strName).transform, "CommonAnima");
            Node(group.transform, "anima", typeof(Animator), typeof(Image));
            group.AddComponent<CommonAnima>();
        }
    }

    /// <summary>
    /// The city-attack tutorial's prefab, with the objects CityAtkCtr finds and its fields hold,
    /// and the prefabs it loads.
    /// </summary>
    static void BuildCityAtk()
    {
        // The prefab is filled first and registered only after every part and field is set.
        GameObject atk = Host.NewPrefab("CityAtk");
        Node(atk.transform, "tanke_effect");
        Node(atk.transform, "AnimaCover", typeof(Image));
        Transform msg = Node(atk.transform, "Msg", typeof(Image), typeof(Button)).transform;
        Node(Node(msg, "bg").transform, "ChatText", typeof(Text), typeof(TypeWriteText));
        Node(msg, "player1", typeof(Image)).transform.localPosition = new Vector3(-250, -400, 0);
        Transform anima = Node(atk.transform, "anima").transform;
        Node(anima, "Move", typeof(Animator), typeof(MoveAnima)).SetActive(false);
        Node(anima, "Stand_own", typeof(Animator), typeof(Atkstandanima)).SetActive(false);
        // Each of the five path objects gets four numbered children, "0" to "3".
        foreach (string strPath in new string[] { "begin", "end", "Myown", "soilderpath", "soilderendpath" })
        {
            Transform path = Node(atk.transform, strPath).transform;
            for (int i = 0; i < 4; i++)
            {
                // Base x is 1200 for begin, 800 for soilderpath and 450 for the other three. For
                // example, begin's child 2 is at (1200 + 20, -480 - 40, 0) = (1220, -520, 0).
                float fX = strPath == "begin" ? 1200f : (strPath == "soilderpath" ? 800f : 450f);
                Node(path, i.ToString()).transform.localPosition = new Vector3(fX + i * 10, -480f - i * 20, 0);
            }
        }
        // The controller is added before its parts exist, and its fields are filled in below.
        CityAtkCtr ctr = atk.AddComponent<CityAtkCtr>();
        // Each part is a hidden child of the prefab with no components; the helper returns it so
        // it can be stored in a field.
        Func<string, GameObject> part = (string strName) =>
        {
            GameObject obj = Node(atk.transform, strName);
            obj.SetActive(false);
            return obj;
        };
        ctr.Wall = part("Wall");
        ctr.Wall1 = part("Wall1");
        ctr.Wall2 = part("Wall2");
        ctr.Corpse_one = part("Corpse_one");
        ctr.Corpse_two = part("Corpse_two");
        ctr.Attack = part("Attack");
        ctr.Fire = part("Fire");
        ctr.Bow = part("Bow");
        ctr.Break = part("Break");
        ctr.Break1 = part("Break1");
        ctr.blood1 = part("blood1");
        ctr.Catapult_3 = part("Catapult_3");
        ctr.Boom1 = part("Boom1");
        ctr.Boom2 = part("Boom2");
        ctr.MY_Catapult1 = part("MY_Catapult1");
        ctr.MY_Catapult2 = part("MY_Catapult2");
        Host.RegisterResource("CityAtk", atk);
        // These six prefabs are registered as empty objects made by NewPrefab.
        foreach (string strName in new string[] { "Soldier_square", "Bow", "attack a city", "Catapult_phalanx", "Catapult", "Broken_catapult" })
        {
            Host.RegisterResource(strName, Host.NewPrefab(strName));
        }
    }

    /// <summary>
    /// Builds the scene and registers the prefabs; returns the object that Main goes on.
    /// </summary>
    public static GameObject Build()
    {
        // GUIRoot sits at the scene root, and both Canvas and Canvas1 hang under it.
        GameObject root = Tagged(Node(null, "GUIRoot"), "GUIRoot");
        // The Canvas carries a GraphicRaycaster, and its child GuiCamera is tagged; FingerTouch
        // finds that camera by this tag.
        Transform canvas = Node(root.transform, "Canvas", typeof(Canvas), typeof(GraphicRaycaster)).transform;
        Tagged(Node(canvas, "GuiCamera", typeof(Camera)), "GuiCamera");
        BuildWorld(canvas);
        BuildCity(canvas);
        // PopupsWindow carries the FingerTouch component and is tagged for lookup.
        Tagged(Node(root.transform, "PopupsWindow", typeof(FingerTouch)), "PopupsWindow");
        Transform canvas1 = Node(root.transform, "Canvas1").transform;
        Transform ip = Node(canvas1, "ip").transform;
        Node(ip, "Text", typeof(Text));
        ip.gameObject.SetActive(false);
        // The second camera is not tagged, so it can only be found by its path,
        // Canvas1/GuiCamera1.
        GameObject guicamera = Node(canvas1, "GuiCamera1", typeof(Camera));
        // The cover has an Image and a BoxCollider, and its loading child holds a Text, a login
        // Button and a progress Slider.
        Transform cover = Node(guicamera.transform, "Cover", typeof(Image), typeof(BoxCollider)).transform;
        Node(cover, "Up");
        Node(cover, "Down", typeof(Image));
        Transform loading = Node(cover, "loading").transform;
        Node(loading, "Text", typeof(Text));
        Node(loading, "loginbtn", typeof(Image), typeof(Button));
        Node(loading, "process", typeof(Slider));
        foreach (string strName in new string[] { "MainRoot", "OtherRoot", "BottomRoot", "LoginRoot" })
        {
            Node(guicamera.transform, strName);
        }
        // The guide is built after the four roots, so GuideRoot comes later in the camera's child
        // order.
        BuildGuide(guicamera.transform);
        // Arow holds Image, and Image holds obj/Text and a second Image; the whole arrow starts
        // hidden.
        Transform arow = Node(guicamera.transform, "Arow").transform;
        Transform arowimage = Node(arow, "Image", typeof(Image), typeof(Button)).transform;
        Node(Node(arowimage, "obj").transform, "Text", typeof(Text));
        Node(arowimage, "Image", typeof(Image));
        arow.gameObject.SetActive(false);
        Node(guicamera.transform, "BeAtk").SetActive(false);
        Node(guicamera.transform, "Trade").SetActive(false);
        Node(root.transform, "Canvas2");
        // LineRoot is a tagged object at the scene root, outside GUIRoot.
        Tagged(Node(null, "LineRoot"), "LineRoot");

        // The message box prefab is switched off before registration, together with its text,
        // retry button and LocalMsgBox.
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
        // A Font named ComingSoon is registered directly; no GameObject is involved.
        Host.RegisterResource("ComingSoon", new Font { name = "ComingSoon" });
        Host.RegisterResource("Move_City", Host.NewPrefab("Move_City"));
        // The WarLine prefab carries both the Image and the LineAnima, because SetLineData colours
        // and sizes that Image.
        GameObject line = Host.NewPrefab("WarLine");
        line.AddComponent<Image>();
        line.AddComponent<LineAnima>();
        Host.RegisterResource("WarLine", line);
        Host.RegisterResource("Knife", Host.NewPrefab("Knife"));
        BuildCityAtk();
        Host.RegisterResource("Smoke", Host.NewPrefab("Smoke"));

        // Main is tagged and returned, and the caller adds the Main component to it.
        return Tagged(Node(null, "Main"), "Main");
    }
}
