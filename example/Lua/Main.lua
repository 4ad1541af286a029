-- The example's start script: LuaManager.InitStart runs this file and calls Main().
function Main()
    print("Main.lua: Main() language " .. get_system_language() .. ", epoch " .. GetUTCTime(0))
end
