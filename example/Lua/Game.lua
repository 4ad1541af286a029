-- The example's game script: GameManager.InitializeForEdit runs it through LuaManager.RunGameLua.
print("Game.lua: game time " .. GetTime() .. " ms, one day after the epoch " .. GetUTCTime(86400))
