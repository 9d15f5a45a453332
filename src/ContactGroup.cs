/*
 * Represents a contact group whose fields are kept in a GroupRecord reached through the DataItem
 * base's Record. Membership is not stored: Members is rebuilt on each read by scanning the owning
 * ContactManager's contacts for a group property whose GroupId equals this group's Id. MemberCount
 * is a separate stored number that Members does not update.
 */
using System;

using System.Collections.Generic;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Android.Broken
{
	internal class ContactGroup : DataItem<ContactGroup.GroupRecord>, IContactGroup
	{
		public class GroupRecord : DataRecord
		{
			public int id;
			public string systemid;
			public string name;
			public string note;
			public string accountname;
			public string accounttype;
			public string sourceid;
			public int version;
			public bool dirty;

			public GroupRecord()
			{
				// Each record starts with a random non-negative id from a Random seeded by a new
				// Guid's hash; nothing here checks it against other groups.
				id = new Random(Guid.NewGuid().GetHashCode()).Next();
			}
		}

		private ContactManager owner;
		private int memberCount;

		internal ContactGroup(ContactManager owner)
		{
			this.owner = owner;
		}

		internal ContactGroup(ContactManager owner, string name)
		{
			this.owner = owner;
			this.Record.name = name;
		}

		public object Clone()
		{
			// Clone copies the name, id, member count and account fields into a new group for the
			// same owner; Note and the remaining record fields are not copied.
			ContactGroup newGroup = new ContactGroup(this.owner, this.Name);
			newGroup.Id = this.Id;
			newGroup.MemberCount = this.memberCount;
			newGroup.AccountName = this.AccountName;
			newGroup.AccountType = this.AccountType;
			return newGroup;
		}

		public ICollection<IContact> Members
		{
			get
			{
				int groupId = this.Id;
				List<IContact> members = new List<IContact>();
				foreach (Contact contact in owner.Contacts)
				{
					foreach (IContactGroupProperty groupProperty in contact.Groups)
					{
						if (groupProperty.GroupId == groupId)
						{
							members.Add(contact);
							// Stopping at the first matching property keeps a contact listed once
							// even if it carries this group twice.
							break;
						}
					}
				}
				return members;
			}
		}

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			return null;
		}

		public int Id
		{
			get
			{
				return this.Record.id;
			}
			set
			{
				this.Record.id = value;
			}
		}

		public string Name
		{
			get
			{
				return this.Record.name;
			}
			set
			{
				this.Record.name = value;
			}
		}

		public string Note
		{
			get
			{
				return this.Record.note;
			}
			set
			{
				this.Record.note = value;
			}
		}

		public string AccountName
		{
			get
			{
				return this.Record.accountname;
			}
			set
			{
				this.Record.accountname = value;
			}
		}

		public string AccountType
		{
			get
			{
				return Record.accounttype;
			}

			set
			{
				this.Record.accounttype = value;
			}
		}

		public int MemberCount
		{
			get
			{
				return memberCount;
			}

			set
			{
				this.memberCount = value;
			}
		}
	}
}
