// Stand-in for the host program's SDK (not the real SDK): only the members that the device module calls.
using System.Collections.Generic;
using System.Globalization;
using Mono.Data.Sqlite;

namespace ZALRELIN.Device.Base.Contacts
{
    /// <summary>
    /// Reads an Android contacts2.db (raw_contacts, data, mimetypes, accounts). Raw contacts
    /// marked deleted come back as recovered records.
    /// </summary>
    public partial class AndroidContactDB : AndroidDB
    {
        /// <summary>
        /// With create false the file is only ever opened read-only; with create true a missing
        /// file is created empty when first read.
        /// </summary>
        public AndroidContactDB(string path, bool create)
            : base(path, null, create)
        {
        }

        /// <summary>
        /// Accounts with a name: from the accounts table, or else from raw_contacts' own columns.
        /// </summary>
        public List<BaseAccountRecord> GetAccounts()
        {
            List<BaseAccountRecord> list = new List<BaseAccountRecord>();
            string sql;
            if (HasTable("accounts"))
            {
                sql = "SELECT account_name, account_type FROM accounts";
            }
            else if (Columns("raw_contacts").Contains("account_name"))
            {
                sql = "SELECT DISTINCT account_name, account_type FROM raw_contacts";
            }
            else
            {
                return list;
            }
            using (SqliteCommand cmd = new SqliteCommand(sql, Connection))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string name = Text(reader, 0);
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    BaseAccountRecord record = new BaseAccountRecord();
                    record.name = name;
                    record.type = Text(reader, 1);
                    list.Add(record);
                }
            }
            return list;
        }

        /// <summary>
        /// Every raw contact in _id order, with its data rows sorted into the record's lists.
        /// </summary>
        public List<BaseContactRecord> GetItems()
        {
            List<BaseContactRecord> list = new List<BaseContactRecord>();
            Dictionary<long, BaseContactRecord> byId = new Dictionary<long, BaseContactRecord>();
            HashSet<string> cols = Columns("raw_contacts");
            string account;
            string from;
            if (cols.Contains("account_id") && HasTable("accounts"))
            {
                account = "a.account_name, a.account_type";
                from = "raw_contacts r LEFT JOIN accounts a ON a._id = r.account_id";
            }
            else
            {
                account = Col(cols, "r.account_name") + ", " + Col(cols, "r.account_type");
                from = "raw_contacts r";
            }
            string sql = "SELECT r._id, " + Col(cols, "r.contact_id") + ", " + Col(cols, "r.sourceid") + ", "
                + Col(cols, "r.version") + ", " + Col(cols, "r.deleted") + ", " + Col(cols, "r.starred") + ", "
                + Col(cols, "r.custom_ringtone") + ", " + Col(cols, "r.display_name") + ", " + account
                + " FROM " + from + " ORDER BY r._id";
            using (SqliteCommand cmd = new SqliteCommand(sql, Connection))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseContactRecord record = new BaseContactRecord();
                    record.id = (int)Number(reader, 0);
                    record.contactid = (int)Number(reader, 1);
                    record.sourceid = Number(reader, 2);
                    record.version = (int)Number(reader, 3);
                    record.IsRecovered = Number(reader, 4) != 0;
                    record.starred = Number(reader, 5) != 0;
                    record.ringtone = Text(reader, 6);
                    record.name.FullInternal = Text(reader, 7);
                    record.account_name = Text(reader, 8);
                    record.account_type = Text(reader, 9);
                    list.Add(record);
                    byId[Number(reader, 0)] = record;
                }
            }
            ReadData(byId);
            return list;
        }

        private void ReadData(Dictionary<long, BaseContactRecord> byId)
        {
            HashSet<string> cols = Columns("data");
            string sql = "SELECT d._id, d.raw_contact_id, m.mimetype, " + Col(cols, "d.is_primary")
                + ", d.data1, d.data2, d.data3, d.data4, d.data5, d.data6, d.data7, d.data8, d.data9, d.data10, "
                + Col(cols, "d.data15") + " FROM data d JOIN mimetypes m ON m._id = d.mimetype_id ORDER BY d._id";
            using (SqliteCommand cmd = new SqliteCommand(sql, Connection))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseContactRecord record;
                    if (!byId.TryGetValue(Number(reader, 1), out record))
                    {
                        continue;
                    }
                    int id = (int)Number(reader, 0);
                    int primary = (int)Number(reader, 3);
                    // data1 is column 4, so dataN is column N + 3.
                    string data1 = Text(reader, 4);
                    string label = Label(Text(reader, 5), Text(reader, 6));
                    switch (Text(reader, 2))
                    {
                        case "vnd.android.cursor.item/name":
                            if (!string.IsNullOrEmpty(data1))
                            {
                                record.name.FullInternal = data1;
                            }
                            record.name.First = Text(reader, 5);
                            record.name.Last = Text(reader, 6);
                            record.name.Prefix = Text(reader, 7);
                            record.name.Middle = Text(reader, 8);
                            record.name.Suffix = Text(reader, 9);
                            record.phonetic_given = Text(reader, 10);
                            record.phonetic_middle = Text(reader, 11);
                            record.phonetic_family = Text(reader, 12);
                            break;
                        case "vnd.android.cursor.item/phone_v2":
                            record.numbers.Add(Normal<BaseContactNormalPropertyRecord>(id, primary, label, data1));
                            break;
                        case "vnd.android.cursor.item/email_v2":
                            record.emails.Add(Normal<BaseContactNormalPropertyRecord>(id, primary, label, data1));
                            break;
                        case "vnd.android.cursor.item/website":
                            record.websites.Add(Normal<BaseContactNormalPropertyRecord>(id, primary, label, data1));
                            break;
                        case "vnd.android.cursor.item/contact_event":
                            record.dates.Add(Normal<BaseContactNormalPropertyRecord>(id, primary, label, data1));
                            break;
                        case "vnd.android.cursor.item/sip_address":
                            record.sips.Add(Normal<BaseContactNormalPropertyRecord>(id, primary, label, data1));
                            break;
                        case "vnd.android.cursor.item/im":
                            BaseContactIMPropertyRecord im = Normal<BaseContactIMPropertyRecord>(id, primary, label, data1);
                            // data5 is the protocol; -1 (custom) names it in data6.
                            im.serviceprovider = Text(reader, 8) == "-1" ? Text(reader, 9) : Text(reader, 8);
                            record.ims.Add(im);
                            break;
                        case "vnd.android.cursor.item/postal-address_v2":
                            BaseContactAddressPropertyRecord addr = Normal<BaseContactAddressPropertyRecord>(id, primary, label, data1);
                            addr.street = Text(reader, 7);
                            addr.pobox = Text(reader, 8);
                            addr.neighborhood = Text(reader, 9);
                            addr.city = Text(reader, 10);
                            addr.province = Text(reader, 11);
                            addr.postcode = Text(reader, 12);
                            addr.country = Text(reader, 13);
                            record.address.Add(addr);
                            break;
                        case "vnd.android.cursor.item/organization":
                            BaseContactOrganizationRecord org = new BaseContactOrganizationRecord();
                            org.id = id;
                            org.primary = primary;
                            org.name = label;
                            org.company = data1;
                            org.title = Text(reader, 7);
                            org.department = Text(reader, 8);
                            org.job = Text(reader, 9);
                            org.symbol = Text(reader, 10);
                            org.companypronunciation = Text(reader, 11);
                            org.officelocation = Text(reader, 12);
                            record.organizations.Add(org);
                            break;
                        case "vnd.android.cursor.item/nickname":
                            record.nicknames.Add(TextProperty(id, primary, data1));
                            break;
                        case "vnd.android.cursor.item/note":
                            record.notes.Add(TextProperty(id, primary, data1));
                            break;
                        case "vnd.android.cursor.item/group_membership":
                            BaseContactGroupPropertyRecord group = new BaseContactGroupPropertyRecord();
                            group.id = id;
                            group.primary = primary;
                            group.groupid = (int)Number(reader, 4);
                            record.groups.Add(group);
                            break;
                        case "vnd.android.cursor.item/photo":
                            byte[] photo = Blob(reader, 14);
                            if (photo != null && photo.Length > 0)
                            {
                                record.icondata = photo;
                            }
                            break;
                    }
                }
            }
        }

        private static T Normal<T>(int id, int primary, string name, string value) where T : BaseContactNormalPropertyRecord, new()
        {
            T record = new T();
            record.id = id;
            record.primary = primary;
            record.name = name;
            record.value = value;
            return record;
        }

        private static BaseContactTextPropertyRecord TextProperty(int id, int primary, string value)
        {
            BaseContactTextPropertyRecord record = new BaseContactTextPropertyRecord();
            record.id = id;
            record.primary = primary;
            record.value = value;
            return record;
        }

        /// <summary>
        /// The Android type number as text, or the custom label when the type is 0 (custom) or missing.
        /// </summary>
        private static string Label(string type, string label)
        {
            if (string.IsNullOrEmpty(type) || type == "0")
            {
                return label;
            }
            return type;
        }

        private static long Number(SqliteDataReader reader, int i)
        {
            long n;
            long.TryParse(Text(reader, i), NumberStyles.Integer, CultureInfo.InvariantCulture, out n);
            return n;
        }
    }
}
