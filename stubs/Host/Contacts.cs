// Stand-in for the host program's SDK (not the real SDK): only the members that the device module calls.
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public enum AccountKind
    {
        Email,
        Phone
    }

    [Flags]
    public enum ContactCapacitabilities
    {
        AddAccount = 0x1,
        AddContact = 0x2,
        ContactPic = 0x4,
        MultiGroup = 0x8
    }

    // Flags: the label list matches kinds and types by overlapping bits.
    [Flags]
    public enum PropertyLabelKind
    {
        CustomLabel = 0x1,
        SystemName = 0x2
    }

    [Flags]
    public enum PropertyLabelType
    {
        Phone = 0x1,
        Email = 0x2,
        Addr = 0x4,
        Im = 0x8,
        Org = 0x10,
        Date = 0x20,
        Sip = 0x40,
        CustomProperty = 0x80
    }

    public partial interface IAccount
    {
        string AccountName { get; }
        string AccountType { get; }
    }

    public partial interface IContactProperty : IDataItem
    {
        int Id { get; }
    }

    public partial interface INamedProperty : IContactProperty
    {
        string Name { get; set; }
    }

    public partial interface IContactNormalProperty : INamedProperty
    {
        string Value { get; set; }
    }

    public partial interface IContactIMProperty : IContactNormalProperty
    {
        string ServiceProvider { get; }
    }

    public partial interface IContactStringProperty : IContactProperty
    {
        string Value { get; }
    }

    public partial interface IContactDateProperty : INamedProperty
    {
        DateTime Value { get; }
    }

    public partial interface IContactGroupProperty : IContactProperty
    {
        int GroupId { get; }
        string Name { get; }
    }

    public partial interface IAddressProperty : INamedProperty
    {
        string Address { get; }
        string Country { get; }
        string Province { get; }
        string City { get; }
        string SubLocality { get; }
        string Street { get; }
        string PostalCode { get; }
        string POBox { get; }
        string ExtendedData { get; }
    }

    public partial interface IOrganizationProperty : INamedProperty
    {
        string Company { get; }
        string Title { get; }
        string Department { get; }
    }

    public partial interface IContactPropertyList<T> : ICollection<T>
    {
        T Add();
        T Find(int id);
    }

    public partial interface INamedPropertyList<T> : IContactPropertyList<T>
    {
        T Add(string name);
        T Add(int labelId);
    }

    public partial interface IContactNormalPropertyList<T> : INamedPropertyList<T>
    {
    }

    public partial interface IContactNormalPropertyList : IContactNormalPropertyList<IContactNormalProperty>
    {
    }

    public partial interface IContactIMPropertyList : IContactNormalPropertyList<IContactIMProperty>
    {
    }

    public partial interface IContactAddressPropertyList : INamedPropertyList<IAddressProperty>
    {
    }

    public partial interface IContactOrganizationPropertyList : INamedPropertyList<IOrganizationProperty>
    {
    }

    public partial interface IContactDatePropertyList : INamedPropertyList<IContactDateProperty>
    {
    }

    public partial interface IContactStringPropertyList : IContactPropertyList<IContactStringProperty>
    {
    }

    public partial interface IContactGroupPropertyList : IContactPropertyList<IContactGroupProperty>
    {
    }

    public partial interface IContact : IAccount
    {
        int Id { get; }
        string FullName { get; }
        string GivenName { get; }
        string MiddleName { get; }
        string FamilyName { get; }
        byte[] PictureData { get; }
        bool Favorited { get; }
        IContactNormalPropertyList PhoneNumbers { get; }
        IContactNormalPropertyList Emails { get; }
        IContactIMPropertyList IMAddresses { get; }
        IContactAddressPropertyList Addresses { get; }
        IContactOrganizationPropertyList Organizations { get; }
        IContactNormalPropertyList Websites { get; }
        IContactStringPropertyList NickNames { get; }
        IContactStringPropertyList Notes { get; }
        IContactDatePropertyList Dates { get; }
        IContactNormalPropertyList Sips { get; }
        IContactGroupPropertyList Groups { get; }
    }

    public partial interface IContactList : ICollection<IContact>
    {
    }

    public partial interface IContactGroup
    {
        int Id { get; }
        string Name { get; }
        ICollection<IContact> Members { get; }
    }

    public partial interface IContactGroupList : ICollection<IContactGroup>
    {
    }

    public partial interface IContactAccount
    {
        string Name { get; }
        string Type { get; }
        AccountKind Kind { get; }
    }

    public partial interface IContactAccountList : ICollection<IContactAccount>
    {
    }

    public partial interface IContactPropertyLabel
    {
        int Id { get; }
        string Name { get; }
        string LabelName { get; }
        PropertyLabelType LabelType { get; }
        PropertyLabelKind Kind { get; }
    }

    public partial interface IContactPropertyLabelList : ICollection<IContactPropertyLabel>
    {
        IContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind);
    }

    public partial interface IContactManager
    {
        IAsyncTask Load(SyncCompletedHandler completed, object userState);
        SyncState SyncState { get; }
        IContactAccountList Accounts { get; }
        IContactGroupList Groups { get; }
        IContactList Contacts { get; }
        IContactPropertyLabelList Labels { get; }
    }
}

namespace ZALRELIN.Device.Base.Contacts
{
    /// <summary>
    /// A contact's structured name. A value type: a record's name field is usable without being
    /// assigned. Full is the display name when one was stored, else the parts joined.
    /// </summary>
    public partial struct ContactName
    {
        public string FullInternal;
        public string Prefix;
        public string First;
        public string Middle;
        public string Last;
        public string Suffix;

        public string Full
        {
            get
            {
                if (!string.IsNullOrEmpty(FullInternal))
                {
                    return FullInternal;
                }
                List<string> parts = new List<string>();
                foreach (string part in new string[] { Prefix, First, Middle, Last, Suffix })
                {
                    if (!string.IsNullOrEmpty(part))
                    {
                        parts.Add(part);
                    }
                }
                return string.Join(" ", parts.ToArray());
            }
            set
            {
                FullInternal = value;
            }
        }
    }

    /// <summary>
    /// One account of contacts2.db (accounts table, or the raw contacts' account columns).
    /// </summary>
    public partial class BaseAccountRecord
    {
        public string name;
        public string type;
    }

    /// <summary>
    /// One raw contact of contacts2.db with its data rows. IsRecovered marks a deleted raw contact.
    /// </summary>
    public partial class BaseContactRecord : DataRecord
    {
        public int id;
        public int contactid;
        public long sourceid;
        public int version;
        public string account_name;
        public string account_type;
        public ContactName name;
        public string phonetic_given;
        public string phonetic_middle;
        public string phonetic_family;
        public string ringtone;
        public string icon;
        public byte[] icondata;
        public bool starred;
        public List<BaseContactGroupPropertyRecord> groups = new List<BaseContactGroupPropertyRecord>();
        public List<BaseContactNormalPropertyRecord> numbers = new List<BaseContactNormalPropertyRecord>();
        public List<BaseContactNormalPropertyRecord> emails = new List<BaseContactNormalPropertyRecord>();
        public List<BaseContactIMPropertyRecord> ims = new List<BaseContactIMPropertyRecord>();
        public List<BaseContactAddressPropertyRecord> address = new List<BaseContactAddressPropertyRecord>();
        public List<BaseContactOrganizationRecord> organizations = new List<BaseContactOrganizationRecord>();
        public List<BaseContactNormalPropertyRecord> websites = new List<BaseContactNormalPropertyRecord>();
        public List<BaseContactTextPropertyRecord> nicknames = new List<BaseContactTextPropertyRecord>();
        public List<BaseContactTextPropertyRecord> notes = new List<BaseContactTextPropertyRecord>();
        public List<BaseContactNormalPropertyRecord> dates = new List<BaseContactNormalPropertyRecord>();
        public List<BaseContactNormalPropertyRecord> sips = new List<BaseContactNormalPropertyRecord>();
    }

    /// <summary>
    /// One data row: id is the data row's _id, primary its is_primary.
    /// </summary>
    public partial class BaseContactPropertyRecord : DataRecord
    {
        public int id;
        public int primary;
    }

    /// <summary>
    /// name is the label: the Android type number as text, or the custom label for type 0.
    /// </summary>
    public partial class BaseContactNamedPropertyRecord : BaseContactPropertyRecord
    {
        public string name;
    }

    public partial class BaseContactNormalPropertyRecord : BaseContactNamedPropertyRecord
    {
        public string value;
    }

    public partial class BaseContactIMPropertyRecord : BaseContactNormalPropertyRecord
    {
        public string serviceprovider;
    }

    /// <summary>
    /// value is the formatted address.
    /// </summary>
    public partial class BaseContactAddressPropertyRecord : BaseContactNormalPropertyRecord
    {
        public string street;
        public string pobox;
        public string neighborhood;
        public string city;
        public string province;
        public string postcode;
        public string country;
        public string sublocality;
    }

    public partial class BaseContactOrganizationRecord : BaseContactNamedPropertyRecord
    {
        public string company;
        public string title;
        public string department;
        public string job;
        public string symbol;
        public string companypronunciation;
        public string officelocation;
    }

    public partial class BaseContactTextPropertyRecord : BaseContactPropertyRecord
    {
        public string value;
    }

    public partial class BaseContactGroupPropertyRecord : BaseContactPropertyRecord
    {
        public int groupid;
    }
}
