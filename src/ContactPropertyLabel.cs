/*
 * Holds one contact property label, fixed at construction, with an id, an internal label name, a
 * display name, a type and a kind.
 */
namespace ZALRELIN.Device.Android.Broken
{
	internal class ContactPropertyLabel : IContactPropertyLabel
	{
		private int id;
		private string labelName;
		private string dispName;
		private PropertyLabelType labelType;
		private PropertyLabelKind kind;

		public ContactPropertyLabel(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
		{
			this.id = id;
			this.labelName = labelName;
			this.dispName = dispName;
			this.labelType = labelType;
			this.kind = kind;
		}

		public int Id
		{
			get
			{
				return id;
			}
		}

		/// <summary>
		/// Name and ToString give the display name, while name lookups in ContactPropertyLabelList
		/// compare LabelName instead.
		/// </summary>
		public string Name
		{
			get
			{
				return dispName;
			}
		}

		public string LabelName
		{
			get
			{
				return labelName;
			}
		}

		public PropertyLabelType LabelType
		{
			get
			{
				return labelType;
			}
		}

		public PropertyLabelKind Kind
		{
			get
			{
				return kind;
			}
		}

		public override string ToString()
		{
			return dispName;
		}
	}
}
