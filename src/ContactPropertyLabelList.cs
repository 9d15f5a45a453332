/*
 * Keeps contact property labels in a List and resolves them by numeric id or by case-insensitive
 * label name, with the methods here locking SyncLock while they add or scan. Strings that parse as
 * an int are treated as ids throughout: Find and GetLabelName look them up by id, and CheckAdd
 * returns null for them. CheckAdd registers unknown free-text names as custom labels, and its
 * INamedProperty overload rewrites a known name into the label's id.
 */
namespace ZALRELIN.Device.Android.Broken
{
    using ZALRELIN.Device;
    using System.Collections;
    using System.Collections.Generic;

    public class ContactPropertyLabelList : List<IContactPropertyLabel>, IContactPropertyLabelList, ICollection, IEnumerable
    {
        public ContactPropertyLabelList()
        {
        }

        /// <summary>
        /// The label is built outside the lock, and only the append is locked.
        /// </summary>
        internal ContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
        {
            ContactPropertyLabel item = new ContactPropertyLabel(id, labelName, dispName, labelType, kind);
            lock (this.SyncLock)
            {
                base.Add(item);
            }
            return item;
        }

        IContactPropertyLabel IContactPropertyLabelList.Add(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
        {
            return this.Add(id, labelName, dispName, labelType, kind);
        }

        internal ContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType)
        {
            return this.Add(id, labelName, dispName, labelType, PropertyLabelKind.SystemName);
        }

        public IContactPropertyLabel CheckAdd(INamedProperty nameProperty, PropertyLabelType labelType)
        {
            int id = 0;
            string name = nameProperty.Name;
            // On a failed TryParse id is left at 0, so every label CheckAdd creates has Id 0; a
            // name such as "7" parses, so nothing is looked up and null is returned.
            if (!string.IsNullOrEmpty(name) && !int.TryParse(name, out id))
            {
                // The lookup and the add are one step under SyncLock, so a label is added once.
                lock (this.SyncLock)
                {
                    // Matching accepts either kind and any overlapping type bits, so an existing
                    // system label with the same name is reused rather than shadowed by a custom
                    // one.
                    IContactPropertyLabel label = this.Find(name, labelType, PropertyLabelKind.SystemName | PropertyLabelKind.CustomLabel);
                    if (label == null)
                    {
                        label = this.Add(id, name, name, labelType, PropertyLabelKind.CustomLabel);
                    }
                    else
                    {
                        // A known name is replaced by its id text, so "Home" matching a label with
                        // Id 1 becomes "1", and later Find(string) calls resolve it by id.
                        nameProperty.Name = label.Id.ToString();
                    }
                    return label;
                }
            }
            return null;
        }

        public IContactPropertyLabel CheckAdd(string name, PropertyLabelType labelType)
        {
            int id = 0;
            if (!string.IsNullOrEmpty(name) && !int.TryParse(name, out id))
            {
                lock (this.SyncLock)
                {
                    // This overload searches and adds only under CustomProperty and CustomLabel,
                    // and has no property to rewrite.
                    IContactPropertyLabel label = this.Find(name, PropertyLabelType.CustomProperty, PropertyLabelKind.CustomLabel);
                    if (label == null)
                    {
                        label = this.Add(id, name, name, PropertyLabelType.CustomProperty, PropertyLabelKind.CustomLabel);
                    }
                    return label;
                }
            }
            return null;
        }

        public IContactPropertyLabel Find(int id, PropertyLabelType type)
        {
            lock (this.SyncLock)
            {
                foreach (IContactPropertyLabel label in this)
                {
                    // Id lookups need the exact type, while name lookups only need shared flag
                    // bits.
                    if ((label.Id == id) && (label.LabelType == type))
                    {
                        return label;
                    }
                }
            }
            return null;
        }

        public IContactPropertyLabel Find(string idName, PropertyLabelType type)
        {
            int id;
            if (int.TryParse(idName, out id))
            {
                return this.Find(id, type);
            }
            // For example "12" resolves as Find(12, type), while "Work" is matched by name across
            // system and custom labels.
            return this.Find(idName, type, PropertyLabelKind.SystemName | PropertyLabelKind.CustomLabel);
        }

        public IContactPropertyLabel Find(string name, PropertyLabelType type, PropertyLabelKind kind)
        {
            lock (this.SyncLock)
            {
                foreach (IContactPropertyLabel label in this)
                {
                    if (((label.LabelType & type) != 0) && ((label.Kind & kind) != 0) && (string.Compare(name, label.LabelName, true) == 0))
                    {
                        return label;
                    }
                }
            }
            return null;
        }

        public string GetLabelName(int id, PropertyLabelType type)
        {
            lock (this.SyncLock)
            {
                foreach (IContactPropertyLabel label in this)
                {
                    if ((label.Id == id) && (label.LabelType == type))
                    {
                        return label.Name;
                    }
                }
            }
            return string.Empty;
        }

        public string GetLabelName(string idName, PropertyLabelType type)
        {
            int id;
            // A non-numeric idName is not looked up by name and yields an empty string.
            if (int.TryParse(idName, out id))
            {
                lock (this.SyncLock)
                {
                    foreach (IContactPropertyLabel label in this)
                    {
                        if ((label.Id == id) && (label.LabelType == type))
                        {
                            return label.Name;
                        }
                    }
                }
            }
            return string.Empty;
        }

        public IContactPropertyLabel[] GetLabels(PropertyLabelType type)
        {
            List<IContactPropertyLabel> list = new List<IContactPropertyLabel>();
            string previousName = string.Empty;
            lock (this.SyncLock)
            {
                foreach (IContactPropertyLabel label in this)
                {
                    // Unlike Find, every bit of type must be set, and a label is skipped when its
                    // display name equals the last one kept; only neighbouring duplicates
                    // collapse, so names Home, Home, Work, Home give Home, Work, Home.
                    if (((label.LabelType & type) == type) && (label.Name != previousName))
                    {
                        previousName = label.Name;
                        list.Add(label);
                    }
                }
            }
            return list.ToArray();
        }

        public object SyncLock
        {
            get
            {
                // Uses the underlying List's SyncRoot, so outside code can lock the same object to
                // coordinate with these methods.
                return ((ICollection)this).SyncRoot;
            }
        }
    }
}
