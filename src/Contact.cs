/*
 * Wraps one contact record together with eleven property lists: groups, emails, phone numbers,
 * IMs, SIP addresses, postal addresses, organizations, dates, websites, nicknames and notes. The
 * loading constructor takes a BaseContactRecord. Scalar fields go through ContactRecord.FromNode,
 * each child record is wrapped in a property object, and most labels are registered with the
 * owning ContactManager. Every list's ItemChanged event feeds SubItemChanged, so adding, changing
 * or deleting any entry marks an unchanged contact as modified. The nested generic list classes
 * add lookup by id or name and adding by label id, and IPropertyCollection.UpdateId lets a caller
 * renumber an entry.
 */
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Base.Contacts;
namespace ZALRELIN.Device.Android.Broken
{
	/// <summary>
	/// Scalar contact fields live in the ContactRecord reached through Record. Multi-valued fields
	/// live in the typed lists below, and the public properties hand those lists out through their
	/// interfaces.
	/// </summary>
	internal class Contact : DataItem<Contact.ContactRecord>, IContact, IDataItem, IRecoveryDataItem, IIntIdKeyDataItem, IAccount, IMobileItemSync
	{
		/// <summary>
		/// The manager this contact belongs to. The loading constructor uses its Labels, Clone
		/// passes it on, and GroupProperty.Name reaches its Groups through Owner.
		/// </summary>
		private ContactManager owner;
		private GroupPropertyList groups;
		private NormalPropertyList emails;
		private NormalPropertyList numbers;
		private IMPropertyList ims;
		private NormalPropertyList sips;
		private AddressPropertyList addresses;
		private OrganizationPropertyList organizations;
		private DatePropertyList dates;
		private NormalPropertyList websites;
		private StringPropertyList nicknames;
		private StringPropertyList notes;
		/// <summary>
		/// Builds empty lists and wires them up. Only groups receives this contact, so that group
		/// entries added later can resolve their names through it. HookSubChanged must run after
		/// every field is assigned, because it subscribes to each list by field.
		/// </summary>
		internal Contact(ContactManager owner)
		{
			this.owner = owner;
			groups = new GroupPropertyList(this);
			emails = new NormalPropertyList();
			numbers = new NormalPropertyList();
			ims = new IMPropertyList();
			sips = new NormalPropertyList();
			addresses = new AddressPropertyList();
			organizations = new OrganizationPropertyList();
			websites = new NormalPropertyList();
			nicknames = new StringPropertyList();
			notes = new StringPropertyList();
			dates = new DatePropertyList();
			HookSubChanged();
		}
		/// <summary>
		/// Chains to the bare constructor first, so all list handlers are already attached while
		/// the lists are being filled. A null collection on the node is skipped and leaves that
		/// list empty. Labels are registered for phones, emails, IMs, addresses, organizations,
		/// dates and SIPs, but not for groups, websites, nicknames or notes.
		/// </summary>
		internal Contact(ContactManager owner, BaseContactRecord node) : this(owner)
		{
			// Scalar fields are copied before any list is filled, so the Id and account values are
			// already set while the children load.
			Record.FromNode(owner, node);
			if(node.groups != null)
			{
				// Group entries get this contact as owner so their Name can look the group up
				// through the manager.
				foreach(BaseContactGroupPropertyRecord groupRecord in node.groups)
				{
					groups.Add(new GroupProperty(this, groupRecord));
				}
				// AcceptChanges is called once per list, after all of its records have been added.
				groups.AcceptChanges();
			}
			if(node.numbers != null)
			{
				foreach(BaseContactNormalPropertyRecord numberRecord in node.numbers)
				{
					numbers.Add(new NormalProperty(numberRecord));
					// Each phone label name is offered to the manager with its PropertyLabelType.
					// The other typed loops below do the same with their own type.
					owner.Labels.CheckAdd(numberRecord.name, PropertyLabelType.Phone);
				}
				numbers.AcceptChanges();
			}
			if(node.emails != null)
			{
				foreach(BaseContactNormalPropertyRecord emailRecord in node.emails)
				{
					emails.Add(new NormalProperty(emailRecord));
					owner.Labels.CheckAdd(emailRecord.name, PropertyLabelType.Email);
				}
				emails.AcceptChanges();
			}
			if(node.ims != null)
			{
				foreach(BaseContactIMPropertyRecord imRecord in node.ims)
				{
					ims.Add(new IMProperty(imRecord));
					owner.Labels.CheckAdd(imRecord.name, PropertyLabelType.Im);
				}
				ims.AcceptChanges();
			}
			if(node.address != null)
			{
				foreach(BaseContactAddressPropertyRecord addressRecord in node.address)
				{
					addresses.Add(new AddressProperty(addressRecord));
					owner.Labels.CheckAdd(addressRecord.name, PropertyLabelType.Addr);
				}
				addresses.AcceptChanges();
			}
			if(node.organizations != null)
			{
				foreach(BaseContactOrganizationRecord organizationRecord in node.organizations)
				{
					organizations.Add(new OrganizationProperty(organizationRecord));
					owner.Labels.CheckAdd(organizationRecord.name, PropertyLabelType.Org);
				}
				organizations.AcceptChanges();
			}
			if(node.websites != null)
			{
				foreach(BaseContactNormalPropertyRecord websiteRecord in node.websites)
				{
					websites.Add(new NormalProperty(websiteRecord));
				}
				websites.AcceptChanges();
			}
			if(node.nicknames != null)
			{
				foreach(BaseContactTextPropertyRecord nicknameRecord in node.nicknames)
				{
					nicknames.Add(new StringProperty(nicknameRecord));
				}
				nicknames.AcceptChanges();
			}
			if(node.notes != null)
			{
				foreach(BaseContactTextPropertyRecord noteRecord in node.notes)
				{
					notes.Add(new StringProperty(noteRecord));
				}
				notes.AcceptChanges();
			}
			if(node.dates != null)
			{
				foreach(BaseContactNormalPropertyRecord dateRecord in node.dates)
				{
					// Date entries parse the record's text value into a DateTime (see
					// DateRecord.FromNode) instead of keeping the string.
					dates.Add(new DateProperty(dateRecord));
					owner.Labels.CheckAdd(dateRecord.name, PropertyLabelType.Date);
				}
				dates.AcceptChanges();
			}
			if(node.sips != null)
			{
				foreach(BaseContactNormalPropertyRecord sipRecord in node.sips)
				{
					sips.Add(new NormalProperty(sipRecord));
					owner.Labels.CheckAdd(sipRecord.name, PropertyLabelType.Sip);
				}
				sips.AcceptChanges();
			}
		}
		/// <summary>
		/// The same SubItemChanged handler is attached to all eleven lists. Calling this twice on
		/// the same lists would attach it twice, so it is called only from the constructor and once
		/// in Clone, after Clone has swapped in the copied lists.
		/// </summary>
		private void HookSubChanged()
		{
			groups.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
			emails.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
			numbers.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
			ims.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
			sips.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
			addresses.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
			organizations.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
			websites.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
			nicknames.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
			notes.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
			dates.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
		}
		/// <summary>
		/// Only Add, Change and Delete actions count. SetModified is called only while the contact
		/// is still Original, so a contact in another state keeps that state. Example: an Original
		/// contact gains an email and becomes modified; a second edit then skips SetModified
		/// because the state is no longer Original.
		/// </summary>
		private void SubItemChanged(object sender, DataItemChangeEventArgs e)
		{
			DataItemAction action = e.Action;
			if(action == DataItemAction.Add || action == DataItemAction.Change || action == DataItemAction.Delete)
			{
				if(base.ItemState == DataItemState.Original)
				{
					base.SetModified();
				}
			}
		}
		/// <summary>
		/// Builds a contact with the same owner, a cloned record and a copy of every list. Each
		/// list copy clones its items through the PropertyList copy constructor.
		/// </summary>
		public virtual object Clone()
		{
			// The constructor call creates and hooks empty lists that the assignments below
			// replace. Only the replacement lists are hooked, by the call at the end.
			Contact contact = new Contact(owner);
			contact.Record = (ContactRecord)Record.Clone();
			// The copied group list gets the new contact as its owner, so groups added to the copy
			// through Add(int) point at the copy.
			contact.groups = new GroupPropertyList(contact, groups);
			contact.emails = new NormalPropertyList(emails);
			contact.addresses = new AddressPropertyList(addresses);
			contact.numbers = new NormalPropertyList(numbers);
			contact.ims = new IMPropertyList(ims);
			contact.organizations = new OrganizationPropertyList(organizations);
			contact.websites = new NormalPropertyList(websites);
			contact.nicknames = new StringPropertyList(nicknames);
			contact.notes = new StringPropertyList(notes);
			contact.dates = new DatePropertyList(dates);
			contact.sips = new NormalPropertyList(sips);
			// Must follow all of the list replacements; otherwise edits to the copied lists would
			// not mark the copy as modified.
			contact.HookSubChanged();
			return contact;
		}
		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			return null;
		}
		public ContactManager Owner
		{
			get
			{
				return owner;
			}
		}
		/// <summary>
		/// Holds the random id that the ContactRecord constructor generated until FromNode
		/// overwrites it with the node's id.
		/// </summary>
		public int Id
		{
			get
			{
				return Record.id;
			}
			set
			{
				Record.id = value;
			}
		}
		public string AccountName
		{
			get
			{
				return Record.accountname;
			}
			set
			{
				Record.accountname = value;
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
				Record.accounttype = value;
			}
		}
		public int NameId
		{
			get
			{
				return Record.nameid;
			}
			set
			{
				Record.nameid = value;
			}
		}
		public string GivenName
		{
			get
			{
				return Record.name.First;
			}
			set
			{
				Record.name.First = value;
			}
		}
		public string MiddleName
		{
			get
			{
				return Record.name.Middle;
			}
			set
			{
				Record.name.Middle = value;
			}
		}
		public string FamilyName
		{
			get
			{
				return Record.name.Last;
			}
			set
			{
				Record.name.Last = value;
			}
		}
		/// <summary>
		/// Reads and writes name.Full. FromNode also copies the node's full name into the record's
		/// separate fullName field, which this property does not touch.
		/// </summary>
		public string FullName
		{
			get
			{
				return Record.name.Full;
			}
			set
			{
				Record.name.Full = value;
			}
		}
		public string FormalName
		{
			get
			{
				return Record.formalName;
			}
			set
			{
				Record.formalName = value;
			}
		}
		public string Picture
		{
			get
			{
				return Record.picture;
			}
			set
			{
				Record.picture = value;
			}
		}
		public byte[] PictureData
		{
			get
			{
				return Record.pictureData;
			}
			set
			{
				Record.pictureData = value;
			}
		}
		public string RingTone
		{
			get
			{
				return Record.ringTone;
			}
			set
			{
				Record.ringTone = value;
			}
		}
		public DateTime CreateTime
		{
			get
			{
				return Record.createTime;
			}
			set
			{
				Record.createTime = value;
			}
		}
		public DateTime ModifiedTime
		{
			get
			{
				return Record.modifyTime;
			}
			set
			{
				Record.modifyTime = value;
			}
		}
		public string Prefix
		{
			get
			{
				return Record.name.Prefix;
			}
			set
			{
				Record.name.Prefix = value;
			}
		}
		public string Suffix
		{
			get
			{
				return Record.name.Suffix;
			}
			set
			{
				Record.name.Suffix = value;
			}
		}
		public string GivenPronunciation
		{
			get
			{
				return Record.givenPronunciation;
			}
			set
			{
				Record.givenPronunciation = value;
			}
		}
		public string FamilyPronunciation
		{
			get
			{
				return Record.familyPronunciation;
			}
			set
			{
				Record.familyPronunciation = value;
			}
		}
		public string MiddlePronunciation
		{
			get
			{
				return Record.middlePronunciation;
			}
			set
			{
				Record.middlePronunciation = value;
			}
		}
		public bool Favorited
		{
			get
			{
				return Record.favorited;
			}
			set
			{
				Record.favorited = value;
			}
		}
		/// <summary>
		/// The lists are handed out directly rather than copied. Caller edits go to the same
		/// instances, so they raise the events that SubItemChanged watches.
		/// </summary>
		public IContactGroupPropertyList Groups
		{
			get
			{
				return groups;
			}
		}
		public IContactNormalPropertyList Emails
		{
			get
			{
				return emails;
			}
		}
		public IContactNormalPropertyList PhoneNumbers
		{
			get
			{
				return numbers;
			}
		}
		public IContactIMPropertyList IMAddresses
		{
			get
			{
				return ims;
			}
		}
		public IContactAddressPropertyList Addresses
		{
			get
			{
				return addresses;
			}
		}
		public IContactOrganizationPropertyList Organizations
		{
			get
			{
				return organizations;
			}
		}
		public IContactNormalPropertyList Websites
		{
			get
			{
				return websites;
			}
		}
		public IContactStringPropertyList NickNames
		{
			get
			{
				return nicknames;
			}
		}
		public IContactStringPropertyList Notes
		{
			get
			{
				return notes;
			}
		}
		public IContactDatePropertyList Dates
		{
			get
			{
				return dates;
			}
		}
		public IContactNormalPropertyList Sips
		{
			get
			{
				return sips;
			}
		}
		/// <summary>
		/// The flat data holder behind a contact. Public fields mirror the device record, and
		/// FromNode fills most of them from a BaseContactRecord.
		/// </summary>
		internal class ContactRecord : DataRecord
		{
			public int id;
			public string sourceid;
			public int nameid;
			public int logicid;
			public int version;
			public string accountname;
			public string accounttype;
			public string fullName;
			public ContactName name;
			public bool dirty;
			public string formalName;
			public string picture;
			public byte[] pictureData;
			public string ringTone;
			public DateTime createTime;
			public DateTime modifyTime;
			public string givenPronunciation;
			public string familyPronunciation;
			public string middlePronunciation;
			public bool favorited;
			public ContactRecord()
			{
				// Seeds a fresh Random with a Guid hash and takes Next(), so a new record starts
				// with a non-negative id below int.MaxValue. Loading replaces it.
				this.id = new Random(Guid.NewGuid().GetHashCode()).Next();
			}
			/// <summary>
			/// Copies scalar fields from the node. Name parts go into the name object, while the
			/// node's full name goes into fullName. The manager argument is not read here.
			/// </summary>
			internal void FromNode(ContactManager manager, BaseContactRecord node)
			{
				this.id = node.id;
				base.IsRecovered = node.IsRecovered;
				// The node's sourceid is stored as its string form.
				this.sourceid = node.sourceid.ToString();
				// The node's contactid is kept as logicid; id comes separately from node.id.
				this.logicid = node.contactid;
				this.accountname = node.account_name;
				this.accounttype = node.account_type;
				this.version = node.version;
				this.name.FullInternal = node.name.FullInternal;
				this.name.First = node.name.First;
				this.name.Middle = node.name.Middle;
				this.name.Last = node.name.Last;
				this.fullName = node.name.Full;
				this.name.Prefix = node.name.Prefix;
				this.name.Suffix = node.name.Suffix;
				// The node's phonetic_given, phonetic_middle and phonetic_family fields map to the
				// three pronunciation fields.
				this.givenPronunciation = node.phonetic_given;
				this.middlePronunciation = node.phonetic_middle;
				this.familyPronunciation = node.phonetic_family;
				this.ringTone = node.ringtone;
				this.picture = node.icon;
				this.pictureData = node.icondata;
				// The node's starred flag becomes favorited; icon and icondata became picture and
				// pictureData just above.
				this.favorited = node.starred;
			}
			public override object Clone()
			{
				return base.Clone();
			}
		}
		/// <summary>
		/// Base list for every property kind. T is the concrete item type and TI is the interface
		/// callers see. The new() constraint lets Add() create items, and every item must also
		/// implement IIntIdKeyDataItem for Find to work.
		/// </summary>
		internal class PropertyList<T, TI> : DataItemList<T, TI>, IContactPropertyList<TI>, IList<TI>, ICollection<TI>, IEnumerable<TI>, IEnumerable where T : class, IDataItem, TI, new() where TI : class, IContactProperty
		{
			/// <summary>
			/// Set only by the constructors that take an owner. The lists that build their entries
			/// without an owner leave it null.
			/// </summary>
			protected Contact owner;
			public PropertyList()
			{
			}
			public PropertyList(Contact owner)
			{
				this.owner = owner;
			}
			/// <summary>
			/// Copy constructor. Each source item is cast to ICloneable and cloned, so an item that
			/// isn't ICloneable throws InvalidCastException. AcceptChanges then runs once for the
			/// whole copy.
			/// </summary>
			public PropertyList(IEnumerable<TI> collection)
			{
				foreach(TI current in collection)
				{
					base.Add((TI)((ICloneable)current).Clone());
				}
				base.AcceptChanges();
			}
			public PropertyList(Contact owner, IEnumerable<TI> collection) : this(collection)
			{
				this.owner = owner;
			}
			/// <summary>
			/// Creates a default T through the new() constraint, adds it to this list and returns
			/// it. Caller-filled fields are set afterwards on the returned item.
			/// </summary>
			public virtual T Add()
			{
				T item = new T();
				Add(item);
				return item;
			}
			TI IContactPropertyList<TI>.Add()
			{
				return this.Add();
			}
			TI IContactPropertyList<TI>.Find(int id)
			{
				return Find(id);
			}
			/// <summary>
			/// Linear scan comparing each item's IIntIdKeyDataItem.Id. The first match wins when
			/// ids repeat, and default(T), which is null, is returned when nothing matches or the
			/// list is empty.
			/// </summary>
			public T Find(int id)
			{
				using(IEnumerator<TI> enumerator = base.GetEnumerator())
				{
					while(enumerator.MoveNext())
					{
						T item = (T)enumerator.Current;
						if(((IIntIdKeyDataItem)item).Id == id)
						{
							return item;
						}
					}
				}
				return default(T);
			}
		}
		/// <summary>
		/// Adds lookup by the Name label and creation with a label given as text or as an integer
		/// id.
		/// </summary>
		internal class NamedPropertyList<T, TI> : PropertyList<T, TI>, INamedPropertyList<TI>, IContactPropertyList<TI>, IList<TI>, ICollection<TI>, IEnumerable<TI>, IEnumerable where T : class, TI, new() where TI : class, INamedProperty
		{
			public NamedPropertyList()
			{
			}
			public NamedPropertyList(IEnumerable<TI> collection) : base(collection)
			{
			}
			/// <summary>
			/// Uses string == equality, so the match is ordinal and case-sensitive. The first match
			/// is returned, and null is returned when there is none.
			/// </summary>
			public TI FindByName(string name)
			{
				using(IEnumerator<TI> enumerator = base.GetEnumerator())
				{
					while(enumerator.MoveNext())
					{
						T item = (T)enumerator.Current;
						if(item.Name == name)
						{
							return item;
						}
					}
				}
				return default(TI);
			}
			/// <summary>
			/// Creates a default item through PropertyList.Add() and only then sets its name, so
			/// the item is already in the list when Name is assigned.
			/// </summary>
			public TI Add(string name)
			{
				TI item = base.Add();
				item.Name = name;
				return item;
			}
			/// <summary>
			/// The label id becomes its decimal text; for example, 2 is stored as the name "2".
			/// </summary>
			public TI Add(int labelId)
			{
				return Add(labelId.ToString());
			}
			TI INamedPropertyList<TI>.Add(string name)
			{
				return Add(name);
			}
			TI INamedPropertyList<TI>.Add(int labelId)
			{
				return Add(labelId);
			}
		}
		internal class NormalPropertyList<T, TI> : NamedPropertyList<T, TI> where T : class, TI, new() where TI : class, IContactNormalProperty
		{
			public NormalPropertyList()
			{
			}
			public NormalPropertyList(IEnumerable<TI> collection) : base(collection)
			{
			}
			/// <summary>
			/// Adds through Add(name) and then sets Value. The int overload converts the label id
			/// to text the same way.
			/// </summary>
			public TI Add(string name, string value)
			{
				TI item = Add(name);
				item.Value = value;
				return item;
			}
			public TI Add(int labelId, string value)
			{
				return Add(labelId.ToString(), value);
			}
		}
		/// <summary>
		/// Holds the group memberships of one contact. Unlike the other lists, it keeps its owner
		/// so new entries can resolve group names.
		/// </summary>
		internal class GroupPropertyList : PropertyList<GroupProperty, IContactGroupProperty>, IContactGroupPropertyList, IContactPropertyList<IContactGroupProperty>, IList<IContactGroupProperty>, ICollection<IContactGroupProperty>, IEnumerable<IContactGroupProperty>, IEnumerable, IPropertyCollection
		{
			public GroupPropertyList(Contact owner) : base(owner)
			{
			}
			public GroupPropertyList(Contact owner, IEnumerable<IContactGroupProperty> collection) : base(owner, collection)
			{
			}
			/// <summary>
			/// Builds the GroupProperty with this list's owner rather than calling the
			/// parameterless Add(), which would leave the owner unset.
			/// </summary>
			public IContactGroupProperty Add(int groupid)
			{
				IContactGroupProperty contactGroupProperty = new GroupProperty(owner, groupid);
				Add(contactGroupProperty);
				return contactGroupProperty;
			}
			/// <summary>
			/// Compares GroupId, the group referenced, rather than the entry's own row Id that Find
			/// and UpdateId use.
			/// </summary>
			public bool Contains(int groupid)
			{
				using(IEnumerator<IContactGroupProperty> enumerator = GetEnumerator())
				{
					while(enumerator.MoveNext())
					{
						if(enumerator.Current.GroupId == groupid)
						{
							return true;
						}
					}
				}
				return false;
			}
			/// <summary>
			/// Renumbers the entry whose row Id equals oldid. Nothing happens when no entry
			/// matches, and only the first entry with that id changes.
			/// </summary>
			public void UpdateId(int oldid, int newid)
			{
				GroupProperty groupProperty = Find(oldid);
				if(groupProperty != null)
				{
					groupProperty.Id = newid;
				}
			}
		}
		/// <summary>
		/// Used for emails, phone numbers, websites and SIP addresses. UpdateId follows the same
		/// find-then-renumber rule as the group list.
		/// </summary>
		internal class NormalPropertyList : NormalPropertyList<NormalProperty, IContactNormalProperty>, IContactNormalPropertyList, IContactNormalPropertyList<IContactNormalProperty>, INamedPropertyList<IContactNormalProperty>, IContactPropertyList<IContactNormalProperty>, IList<IContactNormalProperty>, ICollection<IContactNormalProperty>, IEnumerable<IContactNormalProperty>, IEnumerable, IPropertyCollection
		{
			public NormalPropertyList()
			{
			}
			public NormalPropertyList(IEnumerable<IContactNormalProperty> collection) : base(collection)
			{
			}
			public void UpdateId(int oldid, int newid)
			{
				NormalProperty normalProperty = Find(oldid);
				if(normalProperty != null)
				{
					normalProperty.Id = newid;
				}
			}
		}
		/// <summary>
		/// List for IM entries; it keeps the name/value adding of NormalPropertyList and adds
		/// UpdateId.
		/// </summary>
		internal class IMPropertyList : NormalPropertyList<IMProperty, IContactIMProperty>, IContactIMPropertyList, IContactNormalPropertyList<IContactIMProperty>, INamedPropertyList<IContactIMProperty>, IContactPropertyList<IContactIMProperty>, IList<IContactIMProperty>, ICollection<IContactIMProperty>, IEnumerable<IContactIMProperty>, IEnumerable, IPropertyCollection
		{
			public IMPropertyList()
			{
			}
			public IMPropertyList(IEnumerable<IContactIMProperty> collection) : base(collection)
			{
			}
			public void UpdateId(int oldid, int newid)
			{
				IMProperty imProperty = Find(oldid);
				if(imProperty != null)
				{
					imProperty.Id = newid;
				}
			}
		}
		/// <summary>
		/// List for postal addresses, named by label but without a value-taking Add, since an
		/// address has many fields.
		/// </summary>
		internal class AddressPropertyList : NamedPropertyList<AddressProperty, IAddressProperty>, IContactAddressPropertyList, INamedPropertyList<IAddressProperty>, IContactPropertyList<IAddressProperty>, IList<IAddressProperty>, ICollection<IAddressProperty>, IEnumerable<IAddressProperty>, IEnumerable, IPropertyCollection
		{
			public AddressPropertyList()
			{
			}
			public AddressPropertyList(IEnumerable<IAddressProperty> collection) : base(collection)
			{
			}
			public void UpdateId(int oldid, int newid)
			{
				AddressProperty addressProperty = Find(oldid);
				if(addressProperty != null)
				{
					addressProperty.Id = newid;
				}
			}
		}
		/// <summary>
		/// List for nicknames and notes. These entries carry only a value, with no label name.
		/// </summary>
		internal class StringPropertyList : PropertyList<StringProperty, IContactStringProperty>, IContactStringPropertyList, IContactPropertyList<IContactStringProperty>, IList<IContactStringProperty>, ICollection<IContactStringProperty>, IEnumerable<IContactStringProperty>, IEnumerable, IPropertyCollection
		{
			public StringPropertyList()
			{
			}
			public StringPropertyList(IEnumerable<IContactStringProperty> collection) : base(collection)
			{
			}
			/// <summary>
			/// Builds the entry with its value set, then adds it; the new entry's Id comes from
			/// whatever the record type gives it.
			/// </summary>
			public IContactStringProperty Add(string value)
			{
				StringProperty stringProperty = new StringProperty(value);
				Add(stringProperty);
				return stringProperty;
			}
			public void UpdateId(int oldid, int newid)
			{
				StringProperty stringProperty = Find(oldid);
				if(stringProperty != null)
				{
					stringProperty.Id = newid;
				}
			}
		}
		internal class OrganizationPropertyList : NamedPropertyList<OrganizationProperty, IOrganizationProperty>, IContactOrganizationPropertyList, INamedPropertyList<IOrganizationProperty>, IContactPropertyList<IOrganizationProperty>, IList<IOrganizationProperty>, ICollection<IOrganizationProperty>, IEnumerable<IOrganizationProperty>, IEnumerable, IPropertyCollection
		{
			public OrganizationPropertyList()
			{
			}
			public OrganizationPropertyList(IEnumerable<IOrganizationProperty> collection) : base(collection)
			{
			}
			/// <summary>
			/// Sets only label name, company and title; the other organization fields start unset.
			/// The int overload converts the label id to text first.
			/// </summary>
			public IOrganizationProperty Add(string name, string company, string title)
			{
				OrganizationProperty organizationProperty = new OrganizationProperty(name, company, title);
				Add(organizationProperty);
				return organizationProperty;
			}
			public IOrganizationProperty Add(int labelId, string company, string title)
			{
				return Add(labelId.ToString(), company, title);
			}
			public void UpdateId(int oldid, int newid)
			{
				OrganizationProperty organizationProperty = Find(oldid);
				if(organizationProperty != null)
				{
					organizationProperty.Id = newid;
				}
			}
		}
		/// <summary>
		/// List for dated entries. Values are DateTime rather than text, so it has its own typed
		/// Add overloads.
		/// </summary>
		internal class DatePropertyList : NamedPropertyList<DateProperty, IContactDateProperty>, IContactDatePropertyList, INamedPropertyList<IContactDateProperty>, IContactPropertyList<IContactDateProperty>, IList<IContactDateProperty>, ICollection<IContactDateProperty>, IEnumerable<IContactDateProperty>, IEnumerable, IPropertyCollection
		{
			public DatePropertyList()
			{
			}
			public DatePropertyList(IEnumerable<IContactDateProperty> collection) : base(collection)
			{
			}
			/// <summary>
			/// Builds the DateProperty with name and value and then adds it; the int overload
			/// converts the label to text.
			/// </summary>
			public IContactDateProperty Add(string name, DateTime value)
			{
				IContactDateProperty contactDateProperty = new DateProperty(name, value);
				Add(contactDateProperty);
				return contactDateProperty;
			}
			public IContactDateProperty Add(int labelId, DateTime value)
			{
				return Add(labelId.ToString(), value);
			}
			public void UpdateId(int oldid, int newid)
			{
				DateProperty dateProperty = Find(oldid);
				if(dateProperty != null)
				{
					dateProperty.Id = newid;
				}
			}
		}
		/// <summary>
		/// One group membership. The record holds its own row id and the referenced group id, and
		/// the owner is used only to look up the group name.
		/// </summary>
		internal class GroupProperty : DataItem<BaseContactGroupPropertyRecord>, IContactGroupProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem, IRecoveryDataItem
		{
			private Contact owner;
			public GroupProperty()
			{
			}
			internal GroupProperty(Contact owner, int groupid)
			{
				this.owner = owner;
				Record.groupid = groupid;
			}
			internal GroupProperty(Contact owner, BaseContactGroupPropertyRecord node)
			{
				this.owner = owner;
				Record = node;
			}
			/// <summary>
			/// MemberwiseClone carries over owner and every other field. The record is reassigned
			/// without calling Record.Clone, unlike DateProperty.Clone.
			/// </summary>
			public virtual object Clone()
			{
				GroupProperty groupProperty = (GroupProperty)base.MemberwiseClone();
				groupProperty.Record = Record;
				return groupProperty;
			}
			public int Id
			{
				get
				{
					return Record.id;
				}
				set
				{
					Record.id = value;
				}
			}
			public int GroupId
			{
				get
				{
					return Record.groupid;
				}
				set
				{
					Record.groupid = value;
				}
			}
			/// <summary>
			/// Read-only and computed on each call through owner.Owner.Groups.Find(GroupId). It
			/// returns an empty string when no group has that id.
			/// </summary>
			public string Name
			{
				get
				{
					IContactGroup group = owner.Owner.Groups.Find(GroupId);
					if(group != null)
					{
						return group.Name;
					}
					return string.Empty;
				}
			}
		}
		/// <summary>
		/// A labelled text value, used for emails, phone numbers, websites and SIP addresses.
		/// </summary>
		internal class NormalProperty : DataItem<BaseContactNormalPropertyRecord>, IContactNormalProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem, IRecoveryDataItem
		{
			public NormalProperty()
			{
			}
			public NormalProperty(BaseContactNormalPropertyRecord node)
			{
				Record = node;
			}
			/// <summary>
			/// Like the other property clones except DateProperty's, the record is assigned as is
			/// rather than cloned.
			/// </summary>
			public virtual object Clone()
			{
				NormalProperty normalProperty = (NormalProperty)base.MemberwiseClone();
				normalProperty.Record = Record;
				return normalProperty;
			}
			public NormalProperty(string name, string value)
			{
				Record.name = name;
				Record.value = value;
			}
			public int Id
			{
				get
				{
					return Record.id;
				}
				set
				{
					Record.id = value;
				}
			}
			public string Name
			{
				get
				{
					return Record.name;
				}
				set
				{
					Record.name = value;
				}
			}
			public string Value
			{
				get
				{
					return Record.value;
				}
				set
				{
					Record.value = value;
				}
			}
			/// <summary>
			/// Kept as the record's int. DateRecord converts the same field to a bool, where any
			/// non-zero value means true.
			/// </summary>
			public int Primary
			{
				get
				{
					return Record.primary;
				}
				set
				{
					Record.primary = value;
				}
			}
		}
		/// <summary>
		/// A labelled IM handle that also carries a service provider.
		/// </summary>
		internal class IMProperty : DataItem<BaseContactIMPropertyRecord>, IContactIMProperty, IContactNormalProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem, IRecoveryDataItem
		{
			public IMProperty()
			{
			}
			public IMProperty(BaseContactIMPropertyRecord node)
			{
				Record = node;
			}
			public virtual object Clone()
			{
				IMProperty imProperty = (IMProperty)base.MemberwiseClone();
				imProperty.Record = Record;
				return imProperty;
			}
			public IMProperty(string name, string value)
			{
				Record.name = name;
				Record.value = value;
			}
			public int Id
			{
				get
				{
					return Record.id;
				}
				set
				{
					Record.id = value;
				}
			}
			public string Name
			{
				get
				{
					return Record.name;
				}
				set
				{
					Record.name = value;
				}
			}
			public string ServiceProvider
			{
				get
				{
					return Record.serviceprovider;
				}
				set
				{
					Record.serviceprovider = value;
				}
			}
			public string Value
			{
				get
				{
					return Record.value;
				}
				set
				{
					Record.value = value;
				}
			}
			public int Primary
			{
				get
				{
					return Record.primary;
				}
				set
				{
					Record.primary = value;
				}
			}
		}
		/// <summary>
		/// An unlabelled text value, used for nicknames and notes.
		/// </summary>
		internal class StringProperty : DataItem<BaseContactTextPropertyRecord>, IContactStringProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem, IRecoveryDataItem
		{
			public StringProperty()
			{
			}
			public StringProperty(BaseContactTextPropertyRecord node)
			{
				Record = node;
			}
			public StringProperty(string value)
			{
				Record.value = value;
			}
			public virtual object Clone()
			{
				StringProperty stringProperty = (StringProperty)base.MemberwiseClone();
				stringProperty.Record = Record;
				return stringProperty;
			}
			public int Id
			{
				get
				{
					return Record.id;
				}
				set
				{
					Record.id = value;
				}
			}
			public string Value
			{
				get
				{
					return Record.value;
				}
				set
				{
					Record.value = value;
				}
			}
		}
		/// <summary>
		/// A labelled postal address. Address is the whole address text in Record.value, and the
		/// other properties hold its parts.
		/// </summary>
		internal class AddressProperty : DataItem<BaseContactAddressPropertyRecord>, IAddressProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem, IRecoveryDataItem, IMobileAssignable
		{
			public AddressProperty()
			{
			}
			public AddressProperty(BaseContactAddressPropertyRecord node)
			{
				Record = node;
			}
			public AddressProperty(string name)
			{
				Record.name = name;
			}
			public virtual object Clone()
			{
				AddressProperty addressProperty = (AddressProperty)base.MemberwiseClone();
				addressProperty.Record = Record;
				return addressProperty;
			}
			/// <summary>
			/// Copies address fields from any IAddressProperty and does nothing for other sources.
			/// Id and Name are not copied, so the target keeps its own identity and label.
			/// </summary>
			public void Assign(object source)
			{
				IAddressProperty addressProperty = source as IAddressProperty;
				if(addressProperty != null)
				{
					Country = addressProperty.Country;
					Province = addressProperty.Province;
					City = addressProperty.City;
					SubLocality = addressProperty.SubLocality;
					POBox = addressProperty.POBox;
					PostalCode = addressProperty.PostalCode;
					ExtendedData = addressProperty.ExtendedData;
					Address = addressProperty.Address;
					// Falls back to the full address when the source street is null or empty.
					// Example: a source Street of "" and an Address of "1 Main St" gives a Street
					// of "1 Main St".
					Street = (string.IsNullOrEmpty(addressProperty.Street) ? addressProperty.Address : addressProperty.Street);
				}
			}
			public int Id
			{
				get
				{
					return Record.id;
				}
				set
				{
					Record.id = value;
				}
			}
			public string Name
			{
				get
				{
					return Record.name;
				}
				set
				{
					Record.name = value;
				}
			}
			public string Address
			{
				get
				{
					return Record.value;
				}
				set
				{
					Record.value = value;
				}
			}
			public string Country
			{
				get
				{
					return Record.country;
				}
				set
				{
					Record.country = value;
				}
			}
			public string SubLocality
			{
				get
				{
					return Record.sublocality;
				}
				set
				{
					Record.sublocality = value;
				}
			}
			public string Province
			{
				get
				{
					return Record.province;
				}
				set
				{
					Record.province = value;
				}
			}
			public string City
			{
				get
				{
					return Record.city;
				}
				set
				{
					Record.city = value;
				}
			}
			public string Street
			{
				get
				{
					return Record.street;
				}
				set
				{
					Record.street = value;
				}
			}
			public string PostalCode
			{
				get
				{
					return Record.postcode;
				}
				set
				{
					Record.postcode = value;
				}
			}
			public string POBox
			{
				get
				{
					return Record.pobox;
				}
				set
				{
					Record.pobox = value;
				}
			}
			/// <summary>
			/// Stored in the record's neighborhood field.
			/// </summary>
			public string ExtendedData
			{
				get
				{
					return Record.neighborhood;
				}
				set
				{
					Record.neighborhood = value;
				}
			}
			/// <summary>
			/// Always reads as an empty string, and the setter discards its value; no record field
			/// backs it.
			/// </summary>
			public string CountryCode
			{
				get
				{
					return string.Empty;
				}
				set
				{
				}
			}
		}
		/// <summary>
		/// A labelled organization entry. Company, title, department and the other work fields all
		/// map to same-named record fields, except for CompanyPronunciation and OfficeLocation.
		/// </summary>
		internal class OrganizationProperty : DataItem<BaseContactOrganizationRecord>, IOrganizationProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem, IRecoveryDataItem
		{
			public OrganizationProperty()
			{
			}
			public OrganizationProperty(string name, string company, string title)
			{
				Record.name = name;
				Record.company = company;
				Record.title = title;
			}
			public OrganizationProperty(BaseContactOrganizationRecord node)
			{
				Record = node;
			}
			public virtual object Clone()
			{
				OrganizationProperty organizationProperty = (OrganizationProperty)base.MemberwiseClone();
				organizationProperty.Record = Record;
				return organizationProperty;
			}
			public int Id
			{
				get
				{
					return Record.id;
				}
				set
				{
					Record.id = value;
				}
			}
			public string Name
			{
				get
				{
					return Record.name;
				}
				set
				{
					Record.name = value;
				}
			}
			public string Department
			{
				get
				{
					return Record.department;
				}
				set
				{
					Record.department = value;
				}
			}
			public string Company
			{
				get
				{
					return Record.company;
				}
				set
				{
					Record.company = value;
				}
			}
			public string Job
			{
				get
				{
					return Record.job;
				}
				set
				{
					Record.job = value;
				}
			}
			public string Title
			{
				get
				{
					return Record.title;
				}
				set
				{
					Record.title = value;
				}
			}
			public string Symbol
			{
				get
				{
					return Record.symbol;
				}
				set
				{
					Record.symbol = value;
				}
			}
			public string CompanyPronunciation
			{
				get
				{
					return Record.companypronunciation;
				}
				set
				{
					Record.companypronunciation = value;
				}
			}
			public string OfficeLocation
			{
				get
				{
					return Record.officelocation;
				}
				set
				{
					Record.officelocation = value;
				}
			}
		}
		/// <summary>
		/// Unlike the other properties, this one keeps its own DateRecord and turns the node's text
		/// value into a DateTime when it loads.
		/// </summary>
		internal class DateProperty : DataItem<DateProperty.DateRecord>, IContactDateProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem, IRecoveryDataItem
		{
			public class DateRecord : DataRecord
			{
				public int id;
				public string name;
				public DateTime value;
				public bool primary;
				public DateRecord()
				{
					// Same random starting id as ContactRecord; FromNode replaces it when a node
					// is loaded.
					this.id = new Random(Guid.NewGuid().GetHashCode()).Next();
				}
				/// <summary>
				/// Copies id and name, and turns the int primary into a bool where any non-zero
				/// value means true.
				/// </summary>
				public void FromNode(BaseContactNormalPropertyRecord node)
				{
					this.id = node.id;
					this.name = node.name;
					this.primary = (node.primary != 0);
					// Tries the strict year-month-day form first, treating it as UTC. If that
					// fails, the general invariant-culture parse is tried. If both fail, value is
					// left as DateTime.MinValue.
					if(!DateTime.TryParseExact(node.value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out this.value))
					{
						DateTime.TryParse(node.value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out this.value);
					}
					// Parsing with AssumeUniversal alone returns local time, so this converts
					// back. A plain year-month-day text then ends up as midnight UTC of that day.
					this.value = this.value.ToUniversalTime();
				}
			}
			public DateProperty()
			{
			}
			public DateProperty(BaseContactNormalPropertyRecord node)
			{
				Record.FromNode(node);
			}
			public DateProperty(string name, DateTime value)
			{
				Record.name = name;
				Record.value = value;
			}
			/// <summary>
			/// The only property clone that clones its record, so the copy's fields can change
			/// without touching the source's DateRecord.
			/// </summary>
			public virtual object Clone()
			{
				DateProperty dateProperty = (DateProperty)base.MemberwiseClone();
				dateProperty.Record = (DateRecord)Record.Clone();
				return dateProperty;
			}
			public DateTime Value
			{
				get
				{
					return Record.value;
				}
				set
				{
					Record.value = value;
				}
			}
			public int Id
			{
				get
				{
					return Record.id;
				}
				set
				{
					Record.id = value;
				}
			}
			public string Name
			{
				get
				{
					return Record.name;
				}
				set
				{
					Record.name = value;
				}
			}
		}
		/// <summary>
		/// The renumbering operation that every concrete list except the generic bases provides. It
		/// changes the row Id of the first entry matching oldid and is a no-op when none does.
		/// </summary>
		internal interface IPropertyCollection
		{
			void UpdateId(int oldid, int newid);
		}
	}
}
