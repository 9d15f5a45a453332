/*
 * Adapts a BaseAccountRecord to IContactAccount by copying its name and type and classifying the
 * account once, at construction, as Email or Phone. Later changes to Name through the setter do
 * not reclassify Kind.
 */
namespace ZALRELIN.Device.Android.Broken
{
    using ZALRELIN.Device;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.Base.Contacts;
    using System;
    using System.Runtime.CompilerServices;

    internal class ContactAccount : IContactAccount
    {
        protected string name;
        protected ZALRELIN.Device.AccountKind kind;
        protected int sync;
        protected string type;

        public ContactAccount(BaseAccountRecord node)
        {
            this.name = node.name;
            this.type = node.type;
            // Kind is decided from the name alone: a null or empty name, or one lacking "@", gives
            // Phone, so "Home" is Phone while "x@y" is Email.
            if (string.IsNullOrEmpty(node.name) || !node.name.Contains("@"))
            {
                this.kind = ZALRELIN.Device.AccountKind.Phone;
            }
            else
            {
                this.kind = ZALRELIN.Device.AccountKind.Email;
            }
        }

        public virtual object Clone()
        {
            // A shallow copy is enough here because the fields are strings, an enum and an int,
            // none of which can be changed through a shared reference.
            return base.MemberwiseClone();
        }

        public bool CanAdd
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public ZALRELIN.Device.AccountKind Kind
        {
            get
            {
                return this.kind;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public int Sync
        {
            get
            {
                return this.sync;
            }
        }

        public string Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }
    }
}
