/*
 * Lists a ContactManager's contact groups and looks them up by id.
 */
namespace ZALRELIN.Device.Android.Broken
{
    /// <summary>
    /// The contact groups of a ContactManager.
    /// </summary>
    internal class ContactGroupList : DataItemList<ContactGroup, IContactGroup>, IContactGroupList
    {
        private ContactManager owner;

        public ContactGroupList(ContactManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// A linear search that returns the first group with this id, or null when none matches.
        /// </summary>
        public IContactGroup Find(int id)
        {
            foreach (IContactGroup group in this)
            {
                if (group.Id == id)
                {
                    return group;
                }
            }
            return null;
        }
    }
}
