using System;
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Clans.Chat
{
    /// <summary>
    /// A clan's chat: its messages, oldest first.
    /// </summary>
    [Serializable]
    public class ClanChat : Serializable<ClanChat>
    {
        private List<ClanMsgA> _messages;

        public ClanChat()
        {
            _messages = new List<ClanMsgA>();
        }

        /// <summary>
        /// The chat's own list, oldest first; removing from it removes from the chat.
        /// </summary>
        public List<ClanMsgA> GetMessages()
        {
            return _messages;
        }

        /// <summary>
        /// Puts the message after every message created at or before it, so the list stays in
        /// creation order; a new message goes last, and an updated one goes back to its place.
        /// </summary>
        public void AddMessage(ClanMsgA msg)
        {
            int index = _messages.Count;
            while (index > 0 && _messages[index - 1].created > msg.created)
            {
                index--;
            }
            _messages.Insert(index, msg);
        }
    }
}
