/*
 * Checks two scene helpers and the SimpleJSON library on their own. It covers the lightning
 * strip's mesh as built and after one scrolled frame, the SetAct depth rule in local and world
 * space, and JSON parsing, editing, text output and binary form.
 */
using System;
using System.IO;
using quicksdk.SimpleJSON;
using UnityEngine;
using Xunit;

public class EffectTests
{
    [Fact]
    public void LightningStripBuildsItsMeshAndScrolls()
    {
        Host.Reset();
        Host.bEcho = false;
        GameObject go = new GameObject("line");
        go.AddComponent<LinaAnima>();
        Mesh mesh = go.GetComponent<MeshFilter>().mesh;
        // 768 vertices, 12 per segment over 64 segments as the index 63 * 12 + 4 shows, with as
        // many triangle indices.
        Assert.Equal(768, mesh.vertexCount);
        Assert.Equal(768, mesh.triangles.Length);
        // The strip spans x -640 to 640 and y -10 to 10; its first quad is 20 units wide.
        Assert.Equal(new Vector3(-640, 10, 0), mesh.vertices[0]);
        Assert.Equal(new Vector3(-620, -10, 0), mesh.vertices[1]);
        Assert.Equal(new Vector3(640, 10, 0), mesh.vertices[63 * 12 + 4]);
        Assert.Equal(new Vector2(1, 0), mesh.uv[1]);
        Assert.Contains(" Create Line!!!!!!!!!!!!!!", Host.LogLines);

        // A quarter second scrolls 5 of 20 units: the main quad shrinks by 5 and shows u 0.25..1.
        Host.RunFrame(0.25f);
        Assert.Equal(-625f, mesh.vertices[1].x, 3);
        Assert.Equal(-625f, mesh.vertices[4].x, 3);
        Assert.Equal(0.25f, mesh.uv[0].x, 3);
        Assert.Equal(1f, mesh.uv[1].x, 3);
        Assert.Equal(0.25f, mesh.uv[7].x, 3);
        Assert.Equal(-620f, mesh.vertices[12].x, 3);
    }

    [Fact]
    public void SetActShowsTheObjectOnlyAboveMinus300()
    {
        Host.Reset();
        GameObject parent = new GameObject("p");
        parent.transform.position = new Vector3(0, 0, 100);
        GameObject go = new GameObject("o");
        go.transform.SetParent(parent.transform, false);
        // Exactly -300 already hides the object, yet the depth is still written to local z.
        go.transform.SetAct(-300f);
        Assert.False(go.activeSelf);
        Assert.Equal(-300f, go.transform.localPosition.z);
        // With the flag the depth is world z: the parent is at z 100, so world -10 is local -110.
        go.transform.SetAct(-10f, true);
        Assert.True(go.activeSelf);
        Assert.Equal(-10f, go.transform.position.z, 3);
        Assert.Equal(-110f, go.transform.localPosition.z, 3);
        go.transform.SetAct();
        Assert.False(go.activeSelf);
    }

    [Fact]
    public void JsonParsesReadsWritesAndSerializes()
    {
        JSONNode node = JSON.Parse("{ \"name\": \"a\\\"b\\n\", \"lv\": 12, \"rate\": 0.5, \"ok\": true, \"list\": [1, {\"x\": -3}], \"sub\": {} }");
        Assert.Equal("a\"b\n", node["name"].Value);
        Assert.Equal(12, node["lv"].AsInt);
        Assert.Equal(0.5f, node["rate"].AsFloat);
        Assert.Equal(0.5, node["rate"].AsDouble);
        Assert.True(node["ok"].AsBool);
        Assert.IsType<JSONArray>(node["list"]);
        Assert.Equal(2, node["list"].Count);
        Assert.Equal(-3, node["list"][1]["x"].AsInt);
        Assert.Equal(0, node["sub"].Count);
        // Text output quotes numbers and booleans as strings and separates entries with a comma
        // and a space; ToString("") indents with newlines instead.
        Assert.Equal("{\"name\":\"a\\\"b\\n\", \"lv\":\"12\", \"rate\":\"0.5\", \"ok\":\"true\", \"list\":[\"1\", {\"x\":\"-3\"}], \"sub\":{}}", node.ToString());
        Assert.Equal("{ \n   \"x\" : \"-3\"\n}", node["list"][1].ToString(""));

        // A missing key is a lazy node that joins its parent only when set.
        JSONNode missing = node["missing"];
        // The library's == makes the missing node equal null, and it is not counted among the six
        // keys until something is set on it.
        Assert.True(missing == null);
        Assert.Equal(6, node.Count);
        missing["deep"] = new JSONData(7);
        Assert.Equal(7, node["missing"]["deep"].AsInt);
        node["other"].Value = "v";
        Assert.Equal("v", node["other"].Value);

        MemoryStream ms = new MemoryStream();
        node["list"][1].Serialize(new BinaryWriter(ms));
        BinaryReader reader = new BinaryReader(new MemoryStream(ms.ToArray()));
        // A tag byte for the object, its child count 1 and the key, then the child's tag byte and
        // -3 as a 32-bit int.
        Assert.Equal(2, reader.ReadByte());
        Assert.Equal(1, reader.ReadInt32());
        Assert.Equal("x", reader.ReadString());
        Assert.Equal(4, reader.ReadByte());
        Assert.Equal(-3, reader.ReadInt32());

        // An unclosed array and trailing text after the root both throw.
        Assert.ThrowsAny<Exception>(() => JSON.Parse("{\"a\": [1, 2}"));
        Assert.ThrowsAny<Exception>(() => JSON.Parse("{\"a\": 1} x"));
    }
}
