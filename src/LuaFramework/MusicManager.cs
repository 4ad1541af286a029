using System;

namespace LuaFramework
{
    public class MusicManager : Base
    {
        public void EnableMusic(bool bValue)
        {
            throw new NotImplementedException();
        }

        public void EnableSound(bool bValue)
        {
            throw new NotImplementedException();
        }

        public void PlayBacksound(string strName)
        {
            throw new NotImplementedException();
        }
    }
}
