/*
 * Each setter stores the given Hashtable reference without copying or merging it; each field stays
 * null until its setter runs.
 */
using System.Collections;

namespace LuaFramework
{
    /// <summary>
    /// 聊天管理：keeps the newest table of each kind for the chat list.
    /// </summary>
    public class ChatManager : Base
    {
        public Hashtable NewMsgHash;
        public Hashtable NewPositionMsgHash;
        public Hashtable NewMailMsgHash;
        public Hashtable NewGiftHash;

        /// <summary>
        /// Passing null clears the stored table for that kind.
        /// </summary>
        public void SetNewMsgHash(Hashtable hash)
        {
            NewMsgHash = hash;
        }

        public void SetNewPositionMsgHash(Hashtable hash)
        {
            NewPositionMsgHash = hash;
        }

        public void SetNewMailMsgHash(Hashtable hash)
        {
            NewMailMsgHash = hash;
        }

        public void SetNewGiftHash(Hashtable hash)
        {
            NewGiftHash = hash;
        }
    }
}
