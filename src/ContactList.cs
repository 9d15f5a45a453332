using System.Collections.Generic;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android.Broken
{
    /// <summary>
    /// The contacts of a ContactManager. A recovered contact is matched by content, a live one by
    /// id, and a phone number by its owning contact.
    /// </summary>
    internal class ContactList : DataItemList<Contact, IContact>, IContactList
    {
        private ContactManager owner;
        private BrokenDevice device;

        public ContactList(ContactManager owner, BrokenDevice device)
        {
            this.owner = owner;
            this.device = device;
        }

        /// <summary>
        /// True when a contact with the same full name, phone numbers and emails is already listed.
        /// </summary>
        public bool Find(Contact contact)
        {
            foreach (IContact item in this)
            {
                if (item.FullName == contact.FullName
                    && SameValues(item.PhoneNumbers, contact.PhoneNumbers)
                    && SameValues(item.Emails, contact.Emails))
                {
                    return true;
                }
            }
            return false;
        }

        public Contact Find(int id)
        {
            foreach (IContact item in this)
            {
                if (item.Id == id)
                {
                    return (Contact)item;
                }
            }
            return null;
        }

        /// <summary>
        /// The first contact holding a number that PhoneNumberUtils takes for the same one, or null.
        /// </summary>
        public Contact FindByNumber(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                return null;
            }
            foreach (IContact item in this)
            {
                foreach (IContactNormalProperty phone in item.PhoneNumbers)
                {
                    if (!string.IsNullOrEmpty(phone.Value) && PhoneNumberUtils.compare(phone.Value, number, true))
                    {
                        return (Contact)item;
                    }
                }
            }
            return null;
        }

        private static bool SameValues(IContactNormalPropertyList a, IContactNormalPropertyList b)
        {
            List<string> rest = new List<string>();
            foreach (IContactNormalProperty item in b)
            {
                rest.Add(item.Value);
            }
            foreach (IContactNormalProperty item in a)
            {
                if (!rest.Remove(item.Value))
                {
                    return false;
                }
            }
            return rest.Count == 0;
        }
    }
}
