/*
 * Defines a personal message with its text, sender ID and name, and creation time, plus a
 * collection that wraps a list of messages.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Social
{
    [Serializable]
    public class PersonalMessage : TypeDefs.Utils.Serializable<PersonalMessage>
    {
        public long ID { get; set; }
        public string text { get; set; }
        public DateTime created { get; set; }

        public long senderID { get; set; }
        public string senderName { get; set; }

        /// <summary>
        /// This is the only constructor; id defaults to 0 when it is not passed.
        /// </summary>
        public PersonalMessage(string text, long senderID, string senderName, DateTime created, long id=0)
        {
            this.text = text;
            this.senderID = senderID;
            this.senderName = senderName;
            this.created = created;
            ID = id;
        }
    }

    [Serializable]
    public class PersonalMessageCollection : TypeDefs.Utils.Serializable<PersonalMessageCollection>
    {
        public List<PersonalMessage> collection = new List<PersonalMessage>();

        /// <summary>
        /// Keeps the caller's list reference instead of copying it; the class has no parameterless
        /// constructor.
        /// </summary>
        public PersonalMessageCollection(List<PersonalMessage> items)
        {
            collection = items;
        }
    }
}
