using System.Collections.Generic;

namespace ZALRELIN.Device.Android.Broken
{
    /// <summary>
    /// The contact accounts of a device. A plain list: ContactManager adds to it as a
    /// List&lt;IContactAccount&gt;.
    /// </summary>
    internal class ContactAccountList : List<IContactAccount>, IContactAccountList
    {
        private BrokenDevice device;

        public ContactAccountList(BrokenDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// The account with exactly this name, or null.
        /// </summary>
        public IContactAccount Find(string name)
        {
            foreach (IContactAccount account in this)
            {
                if (account.Name == name)
                {
                    return account;
                }
            }
            return null;
        }

        /// <summary>
        /// The list has no change tracking of its own: its version is its size, which adding or
        /// clearing accounts changes.
        /// </summary>
        public int SyncVersion
        {
            get { return Count; }
        }
    }
}
