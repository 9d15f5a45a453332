/*
 * Represents one call log entry that is read from a recovered database record or created from
 * explicit values. CallItemList uses Equal to skip recovered records that duplicate entries it
 * already holds. OnLoadName fills in the caller's name and picture from the device's contact list.
 * Save returns null, so no changes are written back.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Android.Broken
{
    class CallItem : BaseCalllog<CallItem.CallRecord>,ICallItem
    {
        /// <summary>
        /// Record type for this item; FromNode copies a database record into it field by field.
        /// </summary>
        public class CallRecord : BaseCalllogRecord
        {
            /// <summary>
            /// Copies the fields that Equal compares, among them location and extcalltype.
            /// </summary>
            public void FromNode(BaseCalllogRecord node)
            {
                IsRecovered = node.IsRecovered;
                id = node.id;
                number = node.number;
                contactName = node.contactName;
                time = node.time;
                duration = node.duration;
                calltype = node.calltype;
                contactid = node.contactid;
                location = node.location;
                extcalltype = node.extcalltype;
            }
        }

        private CallManager owner;

        public CallItem(CallManager owner)
        {
            this.owner = owner;
        }

        public CallItem(CallManager owner,BaseCalllogRecord node)
        {
            Record.FromNode(node);
            this.owner = owner;
        }

        /// <summary>
        /// Matches on number, time, location, duration, call type and extended call type, ignoring
        /// id and contact name, so the same call recovered under another id still counts as equal.
        /// </summary>
        public bool Equal(BaseCalllogRecord record)
        {
            return StringUtils.EqualsIgnoreNull(Number, record.number)
                && Time == record.time && StringUtils.EqualsIgnoreNull(Location, record.location)
                && Duration == record.duration && CallType == record.calltype && ExtCallType == record.extcalltype;
        }

        public CallItem(CallManager owner,string number,DateTime time,TimeSpan duration,CallType calltype)
        {
            this.owner = owner;
            Record.number = number;
            Record.time = time;
            Record.duration = duration;
            Record.calltype = calltype;
            // A random id from Random.Next, in the range 0 to int.MaxValue - 1, seeded from a
            // fresh GUID's hash code; it is not checked against ids already in the list.
            Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
            Record.read = true;
        }


        public override IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {            
            return null;
        }


        /// <summary>
        /// After the base lookup, a contact found by number overrides ContactId and ContactName.
        /// The picture is set only when no head image exists yet and the contact has picture data.
        /// The search covers whatever ContactManager has loaded at that time.
        /// </summary>
        protected override void OnLoadName(IMsgNumber number)
        {
            base.OnLoadName(number);
            IContact contact = owner.Device.ContactManager.Contacts.FindByNumber(number.Number);
            if (contact != null)
            {
                number.ContactId = contact.Id;
                number.ContactName = contact.FullName;
                if ((number.HeadImage == null) && (contact.PictureData != null))
                {
                    number.HeadImage = new BaseThumbnailImage(contact.PictureData);
                }
            }
        }
    }

}
