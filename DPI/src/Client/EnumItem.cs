using System;
using SOLRELIO.Common;
using SOLRELIO.Core;

namespace SOLRELIO.Client
{
	/// <summary>
	/// Represents an enumeration item for an <see cref="SOLRELIO.Data.DataItem"/>.
	/// </summary>
	public class EnumItem : SOLRELIOBase, IComparable
	{
		string _Name;
        string _Text;
        object _Value;
		/// <summary>
		/// Only the four-argument constructor sets a position, so items built otherwise start at 0
		/// rather than -1.
		/// </summary>
		int _Position;
        /// <summary>
        /// New items are visible; assigning this field directly raises no Visible notification.
        /// </summary>
        bool _Visible = true;

		/// <summary>
		/// Gets or sets the EnumItemDefinition for this EnumItem.
		/// </summary>
		/// <value>
		/// The EnumItemDefinition.
		/// </value>
		public EnumItemDefinition EnumItemDefinition { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumItem"/> class.
        /// </summary>
        public EnumItem() 
		{
			// The parameterless constructor leaves Name null, so GetHashCode throws on such an
			// item until Name is set.
			CurrentItem = false;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumItem"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="value">Integer value.</param>
        public EnumItem(string name, object value)
        {
            // Set through the properties; neither of these raises a change notification.
            Name = name;
            Value = value;
			this.CurrentItem = false;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumItem"/> class.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="value">Integer value.</param>
		/// <param name="text">Text associated with the name/value pair.</param>
		/// <param name="position">The position of the EnumItem on the state sequence.</param>
		public EnumItem(string name, object value, string text, int position = -1) : this(name, value)
        {
			// The chained constructor has already set Name and Value before this runs.
			this.Text = text;
			CurrentItem = false;
			// A position of -1 is the default when no position is given.
			_Position = position;
		}

		/// <summary>
		/// Gets or sets the name of the EnumItem.
		/// </summary>
		/// <value>
		/// The name of the EnumItem.
		/// </value>
		public string Name 
		{ 
			get{ return _Name; }
			set{ _Name = value; }
		}

		/// <summary>
		/// Gets or sets the value of the EnumItem.
		/// </summary>
		/// <value>
		/// The value of the EnumItem.
		/// </value>
		public object Value 
		{ 
			get{ return _Value; }
			set{ _Value = value; }
		}

		/// <summary>
		/// Gets or sets the text of the EnumItem.
		/// </summary>
		/// <value>
		/// The text of the EnumItem.
		/// </value>
        public string Text
        {
			get { return _Text; }
			set { _Text = value; }
        }

		/// <summary>
		/// Gets or sets a value indicating whether this is the current EnumItem.
		/// </summary>
		/// <value>
		/// <c>true</c> if the current EnumItem; otherwise, <c>false</c>.
		/// </value>
        public bool CurrentItem { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the EnumItem is visible.
		/// </summary>
		/// <value>
		///   <c>true</c> if visible; otherwise, <c>false</c>.
		/// <remarks>
		/// An EnumItem must be visible to be displayed.</remarks>
		/// </value>
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                // The notification fires on every set, even when the value is unchanged.
                _Visible = value;
				// Only Visible raises a change notification; changes to other properties are not
				// reported to bound views.
				OnPropertyChanged("Visible");
            }
        }

		/// <summary>
		/// Gets or sets the position.
		/// </summary>
		/// <value>
		/// The position.
		/// </value>
		public int Position
		{
			get { return _Position; }
			set { _Position = value; }
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/>, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="object"/> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			// String == is ordinal and case-sensitive, and two items with null names count as
			// equal.
			EnumItem ei = obj as EnumItem;
			if (ei == null)
				return false;
			// Identity is the Name alone; Value, Text and Position are ignored, so duplicate names
			// count as equal.
			if (ei.Name == _Name)
				return true;
			return false;
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
		/// </returns>
		public override int GetHashCode()
		{
			// The hash follows Name so it stays consistent with Equals; this throws if Name is
			// null.
			return this.Name.GetHashCode();
		}

		public override String ToString()
		{
			// The display text is Text, which may be null when only the two-argument constructor
			// was used.
			return this.Text;
		}

		#region IComparable Memebers
		/// <summary>
		/// Compares the current instance with another object of the same type and returns an integer that indicates whether
		/// the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
		/// </summary>
		/// <param name="obj">An object to compare with this instance.</param>
		/// <returns>
		/// A value that indicates the relative order of the objects being compared. The return value has these meanings: 
		/// Value	Meaning 
		/// Less than zero	This instance precedes obj in the sort order. 
		/// Zero This instance occurs in the same position in the sort order as obj. 
		/// Greater than zero This instance follows obj in the sort order. 
		/// </returns>
		public int CompareTo(object obj)
		{
			// CompareTo orders EnumItems by name, using an ordinal comparison.
			if (obj == null)
				return -1;

			if (obj is EnumItem)
			{
				EnumItem ei = obj as EnumItem;
				// Ordinal order puts uppercase before lowercase, so "Zeta" sorts before "alpha"; a
				// null Name sorts before any other name.
				return string.Compare(this.Name, ei.Name, StringComparison.Ordinal);
			}
			else
				return -1;
		}
		#endregion

		protected override void Dispose(bool isDisposable)
		{
			if (isDisposable)
			{
				// The definition is released only when disposing; base disposal runs either way.
				if (EnumItemDefinition != null)
				{
					// The EnumItem owns its definition and disposes it along with itself.
					EnumItemDefinition.Dispose();
					// Cleared so a second Dispose call skips the definition instead of disposing
					// it again.
					EnumItemDefinition = null;
				}
			}

			base.Dispose(isDisposable);
		}
	}
}
