/*
 * Checks the functions that C# exposes to Lua: each test boots the game with GameHost.Start, runs
 * snippets through GameHost.Lua, and reads back either the returned values or the C# stores that a
 * script filled. Lua numbers reach C# as doubles, so byte codes, counts and table keys are written
 * as 0.0 or 1.0. The tests cover byte streams, time and language helpers, table imports into the
 * managers, chat copies, component and panel binding, and errors caught by pcall.
 */
using System;
using System.Collections;
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LuaBridgeTests
{
    [Fact]
    public void StreamFunctionsGiveBigEndianBytes()
    {
        GameHost.Start();
        // 258 is 0x0102, so the big-endian four-byte stream reads 0, 0, 1, 2; string.byte with 1
        // and -1 returns every byte of the string.
        Assert.Equal(new object[] { 0.0, 0.0, 1.0, 2.0 }, GameHost.Lua("return string.byte(impl_IntToStream(258), 1, -1)"));
        // -2 as 16 bits is 0xFFFE, which gives 255 and then 254.
        Assert.Equal(new object[] { 255.0, 254.0 }, GameHost.Lua("return string.byte(impl_ShortToStream(-2), 1, -1)"));
        Assert.Equal(new object[] { 255.0, 255.0 }, GameHost.Lua("return string.byte(impl_UShortToStream(65535), 1, -1)"));
        Assert.Equal(new object[] { 0.0, 0.0, 0.0, 0.0 }, GameHost.Lua("return string.byte(impl_UIntToStream(0), 1, -1)"));
        Assert.Equal(8.0, GameHost.Lua("return #impl_Int64ToStream(1)")[0]);
        // The value 1 lands in the eighth and last byte, because big-endian order puts the low
        // byte at the end.
        Assert.Equal(1.0, GameHost.Lua("return string.byte(impl_Int64ToStream(1), 8)")[0]);
        // The double's 8 bytes as BinaryReader reads them (little-endian).
        byte[] bytes = BitConverter.GetBytes(-1.25);
        // string.char rebuilds those eight bytes as a Lua string, and impl_readFloat must return
        // exactly -1.25 from them.
        Assert.Equal(-1.25, GameHost.Lua("return impl_readFloat(string.char(" + string.Join(",", bytes) + "))")[0]);
    }

    [Fact]
    public void TimeAndLanguageFunctions()
    {
        GameHost.Start();
        // The result is in milliseconds, 1577934245 seconds times 1000; the next line turns those
        // seconds back into text.
        Assert.Equal(1577934245000.0, GameHost.Lua("return ConverToUTC('2020-01-02-03-04-05')")[0]);
        Assert.Equal("2020/01/02 03:04:05", GameHost.Lua("return GetUTCTime(1577934245)")[0]);
        GameHost.Frames(149);
        // The expected value after 149 frames is fixed, so GetTime follows the host's frame clock
        // rather than wall time.
        Assert.Equal(2533.0, GameHost.Lua("return GetTime()")[0]);
        Assert.Equal("english", GameHost.Lua("return get_system_language()")[0]);
        // 4 is MiddleCenter in Unity's TextAnchor order, where UpperLeft is 0.
        Assert.Equal(TextAnchor.MiddleCenter, GameHost.Lua("return SetTextAnchor(4)")[0]);
    }

    [Fact]
    public void UserInfoTableReachesGameManagerInPlace()
    {
        GameManager gm = GameHost.Start();
        // The nested alliance table arrives as a Hashtable of its own, which GetUserDataByKeyArray
        // reads below.
        GameHost.Lua("_GameData = { user_info = { id = 1001, name = 'me', national_flag = 3, alliance = { id = 7, name = 'al' } } } GetTable('_GameData.user_info')");
        Hashtable hash = gm.GetHash();
        Assert.Equal("me", gm.GetUserDataByKey("name"));
        Assert.Equal("al", gm.GetUserDataByKeyArray("alliance", "name"));
        Assert.Equal(1001L, gm.GetMeID());
        Assert.True(gm.IsMe(1001L));
        Assert.True(gm.IsMe("me"));
        Assert.True(gm.IsAllianceMember(7));
        Assert.Equal(3, gm.GetFlagId());
        Assert.True(GameHost.Logged("TDGAAccount.SetAccountName 1001 me"));
        // A second import refills the same table, and keys no longer sent are gone.
        GameHost.Lua("_GameData.user_info = { id = 1001, name = 'renamed' } GetTable('_GameData.user_info')");
        // The reference is the same because the import clears and refills the existing Hashtable
        // instead of replacing it.
        Assert.Same(hash, gm.GetHash());
        Assert.Equal("renamed", gm.GetUserDataByKey("name"));
        Assert.False(hash.ContainsKey("alliance"));
    }

    [Fact]
    public void EveryTableNameReachesItsStore()
    {
        GameManager gm = GameHost.Start();
        // Each name maps to its own store: flag_data and grid_info to MapManager, building_info_kv
        // to CityManager, march_list_info to MarchManager, GLobalConst to GameManager, and the
        // chat sizes to UIChatList's static table.
        GameHost.Lua("flag_data = { [1] = 'f' } _GameData = { grid_info = { a = { x = 1 } }, building_info_kv = { b = { level = 2 } }, march_list_info = {} }" +
            " GLobalConst = { max = 9 } chat_uilist = { ChildSizeList = { 30, 40 } }" +
            " for _, n in ipairs({ 'flag_data', '_GameData.grid_info', '_GameData.building_info_kv', '_GameData.march_list_info', 'GLobalConst', 'chat_uilist.ChildSizeList' }) do GetTable(n) end");
        Assert.Equal("f", GameHost.Mager<MapManager>("MapManager").GetFlagHash()[1.0]);
        Assert.Equal(1.0, ((Hashtable)GameHost.Mager<MapManager>("MapManager").GetWorldHash()["a"])["x"]);
        Assert.Equal(2.0, ((Hashtable)GameHost.Mager<CityManager>("CityManager").GetBuildHash()["b"])["level"]);
        Assert.Empty(GameHost.Mager<MarchManager>("MarchManager").GetMarchHash());
        Assert.Equal(9.0, gm.globalConstHash["max"]);
        Assert.Equal(40.0, UIChatList.ChildSizeList[2.0]);
        // A table that the script has not defined yet leaves its store as it was.
        GameHost.Lua("flag_data = nil GetTable('flag_data')");
        Assert.Equal("f", GameHost.Mager<MapManager>("MapManager").GetFlagHash()[1.0]);
    }

    [Fact]
    public void ChatTablesReachChatManagerAsFreshCopies()
    {
        GameHost.Start();
        ChatManager chat = GameHost.Mager<ChatManager>("ChatManager");
        GameHost.Lua("GetNewMsgTable({ msg = 'hi', from = { name = 'a' } }) GetNewSharePosTable({ x = 3 }) GetNewShareReport({ id = 4 }) GetGiftTable({ gift = 5 })");
        Assert.Equal("hi", chat.NewMsgHash["msg"]);
        Assert.Equal("a", ((Hashtable)chat.NewMsgHash["from"])["name"]);
        Assert.Equal(3.0, chat.NewPositionMsgHash["x"]);
        Assert.Equal(4.0, chat.NewMailMsgHash["id"]);
        Assert.Equal(5.0, chat.NewGiftHash["gift"]);
        Hashtable first = chat.NewMsgHash;
        GameHost.Lua("GetNewMsgTable({ msg = 'again' })");
        // Each call builds a new Hashtable, so the earlier one still holds 'hi'.
        Assert.NotSame(first, chat.NewMsgHash);
        Assert.Equal("hi", first["msg"]);
    }

    [Fact]
    public void LuaAddsAComponentAndAPanelShowsItsLuaData()
    {
        GameHost.Start("function addto(go, name) LuaAddComponent(go, name) end function Main() end");
        GameObject panel = new GameObject("panel_test");
        GameObject title = new GameObject("title");
        title.transform.SetParent(panel.transform);
        title.AddComponent<Text>();
        Util.CallGlobalMethod("addto", panel, "UIAttrBindParent");
        // An unknown component name must not throw.
        Util.CallGlobalMethod("addto", panel, "NoSuchComponent");
        Assert.NotNull(panel.GetComponent<UIAttrBindParent>());
        // Keys of the panel's table are matched to children by name, so title shows 'Hello'; count
        // has no child here.
        GameHost.Lua("panel_test = { title = 'Hello', count = 3 } NotifyPanelUpdate('panel_test')");
        Assert.Equal("Hello", title.GetComponent<Text>().text);
        Assert.Null(DataConver.GetPanelData("panel_missing"));
    }

    [Fact]
    public void ErrorsReachLuaPcall()
    {
        GameHost.Start();
        object[] res = GameHost.Lua("return pcall(impl_IntToStream)");
        Assert.Equal(false, res[0]);
        // A missing argument becomes a Lua error that mentions arguments, and pcall returns it
        // with false.
        Assert.Contains("arguments", (string)res[1]);
        // 'abc' holds fewer than the eight bytes that a double needs.
        res = GameHost.Lua("return pcall(impl_readFloat, 'abc')");
        Assert.Equal(false, res[0]);
        res = GameHost.Lua("return pcall(GetUTCTime, {})");
        Assert.Equal(false, res[0]);
        Assert.Contains("number expected", (string)res[1]);
        res = GameHost.Lua("return pcall(SetTGTS, { event = 'trackEvent', eventName = 'e', params = { a = 1 } })");
        Assert.Equal(true, res[0]);
        res = GameHost.Lua("return pcall(SetTGTS, { event = 'trackBeginPay' })");
        // trackBeginPay without its fields raises an error, while the trackEvent call above
        // succeeds.
        Assert.Equal(false, res[0]);
    }
}
