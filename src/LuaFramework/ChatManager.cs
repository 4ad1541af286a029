using System;
using System.Collections;

namespace LuaFramework
{
    public class ChatManager : Base
    {
        public void SetNewMsgHash(Hashtable hash)
        {
            throw new NotImplementedException();
        }

        public void SetNewPositionMsgHash(Hashtable hash)
        {
            throw new NotImplementedException();
        }

        public void SetNewMailMsgHash(Hashtable hash)
        {
            throw new NotImplementedException();
        }

        public void SetNewGiftHash(Hashtable hash)
        {
            throw new NotImplementedException();
        }
    }
}
