/*
 * Tests reading contacts from the contacts2.db of a phone in "recovery" mode. Each test seeds that
 * database from Schema plus its own rows, then uses Load to open a device, run the contact
 * manager's load to the end and return the manager. The tests then check the contacts, their
 * details, the accounts and the labels. The last test builds a device for a different serial and
 * expects its load to fail and leave no contacts.
 */
using System.Linq;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace ZALRELIN.Device.Android.Broken.Tests
{
    // Contacts from the phone's contacts2.db.
    public class ContactTests
    {
        /// <summary>
        /// Internal, so that MessageTests can plant an unreadable file at this same path.
        /// </summary>
        internal const string Contacts2 = "/data/data/com.android.providers.contacts/databases/contacts2.db";

        // Tables and columns of the sample's contacts2.sql that the reader needs; mimetype ids as there.
        const string Schema =
            "CREATE TABLE accounts (_id INTEGER PRIMARY KEY, account_name TEXT, account_type TEXT);" +
            "CREATE TABLE raw_contacts (_id INTEGER PRIMARY KEY, account_id INTEGER, deleted INTEGER, display_name TEXT);" +
            "CREATE TABLE mimetypes (_id INTEGER PRIMARY KEY, mimetype TEXT);" +
            "CREATE TABLE data (_id INTEGER PRIMARY KEY, mimetype_id INTEGER, raw_contact_id INTEGER, data1 TEXT, data2 TEXT," +
            " data3 TEXT, data4 TEXT, data5 TEXT, data6 TEXT, data7 TEXT, data8 TEXT, data9 TEXT, data10 TEXT);" +
            "INSERT INTO mimetypes VALUES (1, 'vnd.android.cursor.item/email_v2'), (2, 'vnd.android.cursor.item/im')," +
            " (3, 'vnd.android.cursor.item/nickname'), (4, 'vnd.android.cursor.item/organization'), (5, 'vnd.android.cursor.item/phone_v2')," +
            " (7, 'vnd.android.cursor.item/name'), (8, 'vnd.android.cursor.item/postal-address_v2'), (11, 'vnd.android.cursor.item/group_membership')," +
            " (12, 'vnd.android.cursor.item/note'), (13, 'vnd.android.cursor.item/contact_event'), (14, 'vnd.android.cursor.item/website');" +
            "INSERT INTO accounts VALUES (1, 'vnd.sec.contact.phone', 'vnd.sec.contact.phone');";

        /// <summary>
        /// Each call opens a new device from the phone, so no manager state carries over between
        /// tests.
        /// </summary>
        static IContactManager Load(TestPhone phone)
        {
            IContactManager contacts = phone.Open().ContactManager;
            // The load is run to the end before the manager is returned, so callers read filled
            // lists. Tests that expect a failure skip this helper and check Start().WaitDone()
            // themselves.
            TestPhone.Run(contacts.Load(null, null));
            return contacts;
        }

        [Fact]
        public void LoadGivesTheContactsWithTheirDetails()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                // The mimetype_id of each data row picks its kind from the Schema's mimetypes: 7
                // name, 5 phone, 1 email, 4 organization, 2 IM, 14 website, 3 nickname, 12 note,
                // 13 event and 11 group membership. The postal row (8) has its own insert because
                // it fills data7, the city that the address assertion reads.
                phone.Database(Contacts2, Schema +
                    "INSERT INTO raw_contacts VALUES (1, 1, 0, 'Anna Schmidt');" +
                    "INSERT INTO data (mimetype_id, raw_contact_id, data1, data2, data3, data4, data5) VALUES" +
                    " (7, 1, 'Anna Schmidt', 'Anna', 'Schmidt', NULL, NULL), (5, 1, '+4915123456789', '2', NULL, NULL, NULL)," +
                    " (1, 1, 'anna@example.com', '2', NULL, NULL, NULL), (4, 1, 'Example GmbH', '1', NULL, 'Manager', NULL)," +
                    " (2, 1, 'anna.skype', '3', NULL, NULL, '3'), (14, 1, 'https://anna.example.com', '1', NULL, NULL, NULL)," +
                    " (3, 1, 'Annie', '1', NULL, NULL, NULL), (12, 1, 'Met in 2019', NULL, NULL, NULL, NULL)," +
                    " (13, 1, '1985-04-12', '3', NULL, NULL, NULL), (11, 1, '2', NULL, NULL, NULL, NULL);" +
                    "INSERT INTO data (mimetype_id, raw_contact_id, data1, data2, data7) VALUES (8, 1, 'Hauptstr. 5, Berlin', '1', 'Berlin');");

                // Single also checks that the one raw_contacts row gives exactly one contact.
                IContact anna = Load(phone).Contacts.Single();

                // FullName, GivenName and FamilyName come from data1, data2 and data3 of the name
                // row.
                Assert.Equal(new[] { "Anna Schmidt", "Anna", "Schmidt" }, new[] { anna.FullName, anna.GivenName, anna.FamilyName });
                Assert.Equal("+4915123456789", anna.PhoneNumbers.Single().Value);
                Assert.Equal("anna@example.com", anna.Emails.Single().Value);
                // Address is data1 and City is data7 of the mimetype 8 row. They are joined with
                // "/" so that one assertion checks both.
                Assert.Equal("Hauptstr. 5, Berlin/Berlin", anna.Addresses.Select(a => a.Address + "/" + a.City).Single());
                // Company is data1 and Title is data4 of the organization row.
                Assert.Equal("Example GmbH/Manager", anna.Organizations.Select(o => o.Company + "/" + o.Title).Single());
                Assert.Equal("anna.skype", anna.IMAddresses.Single().Value);
                Assert.Equal("https://anna.example.com", anna.Websites.Single().Value);
                Assert.Equal("Annie", anna.NickNames.Single().Value);
                Assert.Equal("Met in 2019", anna.Notes.Single().Value);
                // The event's data1 text becomes a date value, and formatting it back gives the
                // same text.
                Assert.Equal("1985-04-12", anna.Dates.Single().Value.ToString("yyyy-MM-dd"));
                // The group membership row's data1 text '2' becomes the numeric GroupId 2.
                Assert.Equal(2, anna.Groups.Single().GroupId);
            }
        }

        [Fact]
        public void RecoveredContactIsDroppedWhenItRepeatsALiveOneAndKeptAsRecoveredOtherwise()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                // 1 and 2: two live contacts alike (both stay); 3: deleted, repeats them; 4: deleted,
                // same name and number but one more number.
                phone.Database(Contacts2, Schema +
                    "INSERT INTO raw_contacts VALUES (1, 1, 0, 'Peter Alt'), (2, 1, 0, 'Peter Alt'), (3, 1, 1, 'Peter Alt'), (4, 1, 1, 'Peter Alt');" +
                    "INSERT INTO data (mimetype_id, raw_contact_id, data1, data2) VALUES (5, 1, '+49407654321', '1')," +
                    " (5, 2, '+49407654321', '1'), (5, 3, '+49407654321', '1'), (5, 4, '+49407654321', '1'), (5, 4, '+49401111111', '1');");

                IContact[] contacts = Load(phone).Contacts.ToArray();

                // Id 3 is gone because it is deleted and has exactly the name and the single
                // number of a live contact. Id 4 is kept because its extra number matches no live
                // contact. The two identical live contacts 1 and 2 are not merged with each other.
                Assert.Equal(new[] { 1, 2, 4 }, contacts.Select(c => c.Id).OrderBy(id => id));
                // IsRecovered follows the deleted column of each kept row. The cast shows that
                // contacts also implement IRecoveryDataItem.
                Assert.Equal(new[] { false, false, true }, contacts.OrderBy(c => c.Id).Select(c => ((IRecoveryDataItem)c).IsRecovered));
            }
        }

        [Fact]
        public void AccountsAreListedOnceByNameWithTheKindTheNameGives()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                phone.Database(Contacts2, Schema +
                    "INSERT INTO accounts VALUES (2, 'jane@gmail.com', 'com.google'), (3, 'jane@gmail.com', 'com.whatsapp');");

                IContactAccount[] accounts = Load(phone).Accounts.ToArray();

                // Account 3 repeats the name of account 2 and is not listed, so the first row for
                // a name wins and the list keeps row order. Kind is expected from the name: the
                // built-in phone account gives Phone, and the address-like name gives Email.
                Assert.Equal(new[] { "vnd.sec.contact.phone/vnd.sec.contact.phone/Phone", "jane@gmail.com/com.google/Email" },
                    accounts.Select(a => a.Name + "/" + a.Type + "/" + a.Kind));
            }
        }

        [Fact]
        public void CustomLabelIsRegisteredOnceAndTypeNumbersAreNot()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                // data2 is the type: 0 (custom) with the label in data3, or an Android type number.
                phone.Database(Contacts2, Schema +
                    "INSERT INTO raw_contacts VALUES (1, 1, 0, 'Tom Becker');" +
                    "INSERT INTO data (mimetype_id, raw_contact_id, data1, data2, data3) VALUES (5, 1, '+491761', '0', 'Boat')," +
                    " (5, 1, '+491762', '0', 'Boat'), (5, 1, '+491763', '2', NULL);");

                // The two custom rows share the label "Boat" and register it once. The row with
                // type number 2 registers nothing, so Labels holds one entry.
                IContactPropertyLabel label = Load(phone).Labels.Single();

                Assert.Equal("Boat", label.LabelName);
                Assert.Equal(PropertyLabelKind.CustomLabel, label.Kind);
            }
        }

        [Fact]
        public void LoadFailsForADeviceWhoseSerialIsNotThePhones()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                phone.Database(Contacts2, Schema + "INSERT INTO raw_contacts VALUES (1, 1, 0, 'Lisa Wong');");
                // This device is made for the serial "OTHER0001" rather than the TestPhone's,
                // while the phone's database still exists.
                IMobileDevice other = BrokenDeviceManager.MakeBrokenDevice(
                    new USBDeviceConnection(new USBDeviceBaseInfo("OTHER0001")));

                // WaitDone returns false for the failed load.
                Assert.False(other.ContactManager.Load(null, null).Start().WaitDone());
                // After the failed load no contact is listed, not even part of the seeded one.
                Assert.Empty(other.ContactManager.Contacts);
            }
        }
    }
}
