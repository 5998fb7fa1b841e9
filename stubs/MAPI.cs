// Stand-in for CDO (MAPI.Session, MAPI.Message) over the Outlook stand-in's stores: a message is
// an item found there by its EntryID and its folder's StoreID. Only what GarsaNix calls.
using System;

namespace MAPI
{
    public class Session
    {
        public object Logon(object ProfileName, object ProfilePassword, object ShowDialog, object NewSession,
            object ParentWindow, object NoMail, object ProfileInfo)
        {
            return null;
        }

        public object GetMessage(object ID, object StoreID)
        {
            Outlook.NameSpace store = Outlook.NameSpace.Open((string)StoreID);
            object item = store == null ? null : store.Find((string)ID);
            if (item == null)
            {
                throw new ArgumentException("No message " + ID + " in store " + StoreID);
            }
            return new Message(item);
        }

        public object Logoff()
        {
            return null;
        }
    }

    public class Message
    {
        readonly object item;

        internal Message(object item)
        {
            this.item = item;
        }

        /// <summary>Removes the item for good, without passing through Deleted Items.</summary>
        public object Delete(object DeletedItems)
        {
            Outlook.NameSpace.FolderOf(item).Items.Remove(item);
            return null;
        }
    }
}
