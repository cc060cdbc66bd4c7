using System;
using System.Collections.Generic;
using SOLRELIO.RTSACP.XML;

namespace SOLRELIO.Client
{
	/// <summary>
	/// Represents an indexed item for an upload or download operation.
	/// </summary>
	public class IndexedItem
	{
		/// <summary>
		/// Immutable: the name and index are fixed when the object is constructed.
		/// </summary>
		private string _itemName;
		private int _index;

		/// <summary>
		/// Gets the name of the item.
		/// </summary>
		/// <value>
		/// The name of the item.
		/// </value>
		public string ItemName
		{
			get
			{
				return _itemName;
			}
		}

		/// <summary>
		/// Gets the index.
		/// </summary>
		/// <value>
		/// The index.
		/// </value>
		public int Index
		{
			get
			{
				return _index;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IndexedItem"/> class.
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		/// <param name="index">The index.</param>
		public IndexedItem(string itemName, int index)
		{
			_itemName = itemName;
			_index = index;
		}
	}

	/// <summary>
	/// Represents a collection of <see cref="IndexedItem"/>'s for an upload or download operation.
	/// </summary>
	public class IndexItemCollection : List<IndexedItem>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IndexItemCollection"/> class.
		/// </summary>
		public IndexItemCollection()
		{

		}
	}

	/// <summary>
	/// Represents an item for an upload or download operation.
	/// </summary>
	public class UploadDownloadItem
	{
		/// <summary>
		/// Every constructor creates an empty IndexItemList, so it is non-null unless a caller
		/// assigns null.
		/// </summary>
		private string _itemName;
		private object _value;

		/// <summary>
		/// IsIndexed is not derived from IndexItemList; callers keep the two consistent themselves.
		/// </summary>
		private bool _isIndexed;
		private IndexType _indexType;
		private IndexItemCollection _indexItemList;
		private string _indexItemName;

		/// <summary>
		/// Gets or sets the name of the item.
		/// </summary>
		/// <value>
		/// The name of the item.
		/// </value>
		public string ItemName
		{
			get
			{
				return _itemName;
			}
			set
			{
				_itemName = value;
			}
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>
		/// The value.
		/// </value>
		public object Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this item is indexed.
		/// </summary>
		/// <value>
		/// <c>true</c> if this item is indexed; otherwise, <c>false</c>.
		/// </value>
		public bool IsIndexed
		{
			get
			{
				return _isIndexed;
			}
			set
			{
				_isIndexed = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the index.
		/// </summary>
		/// <value>
		/// The type of the index.
		/// </value>
		public IndexType IndexType
		{
			get
			{
				return _indexType;
			}
			set
			{
				_indexType = value;
			}
		}

		/// <summary>
		/// Gets or sets the index item list.
		/// </summary>
		/// <value>
		/// The index item list.
		/// </value>
		public IndexItemCollection IndexItemList
		{
			get
			{
				return _indexItemList;
			}
			set
			{
				_indexItemList = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the index item.
		/// </summary>
		/// <value>
		/// The name of the index item.
		/// </value>
		public string IndexItemName
		{
			get
			{
				return _indexItemName;
			}
			set
			{
				_indexItemName = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UploadDownloadItem"/> class.
		/// </summary>
		public UploadDownloadItem()
		{
			_indexItemList = new IndexItemCollection();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UploadDownloadItem"/> class.
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		public UploadDownloadItem(string itemName)
		{
			_itemName = itemName;
			_indexItemList = new IndexItemCollection();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UploadDownloadItem"/> class.
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		/// <param name="value">The value.</param>
		public UploadDownloadItem(string itemName, object value)
		{
			_itemName = itemName;
			_value = value;
			_indexItemList = new IndexItemCollection();
		}
	}

	/// <summary>
	/// Contains the result status of an upload or download operation of an item.
	/// </summary>
	public class UploadDownloadResultItem : UploadDownloadItem
	{
		/// <summary>
		/// Gets or sets the statuscode of the result.
		/// </summary>
		/// <value>
		/// The statuscode.
		/// </value>
		public SOLRELIO.Common.StatusCode Statuscode { get; set; }


		/// <summary>
		/// Initializes a new instance of the <see cref="UploadDownloadItem"/> class.
		/// </summary>
		public UploadDownloadResultItem()
		{
			// A result defaults to Good; only the four-argument constructor sets another status.
			Statuscode = SOLRELIO.Common.StatusCode.Good;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UploadDownloadItem"/> class.
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		public UploadDownloadResultItem(string itemName)
			: base(itemName)
		{
			Statuscode = SOLRELIO.Common.StatusCode.Good;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UploadDownloadItem"/> class.
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		/// <param name="value">The value.</param>
		public UploadDownloadResultItem(string itemName, object value)
			: base(itemName, value)
		{
			Statuscode = SOLRELIO.Common.StatusCode.Good;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UploadDownloadItem"/> class.
		/// </summary>
		/// <param name="itemName">Name of the item.</param>
		/// <param name="value">The value.</param>
		/// <param name="statusCode">The status code.</param>
		public UploadDownloadResultItem(string itemName, object value, SOLRELIO.Common.StatusCode statusCode)
			: base(itemName, value)
		{
			Statuscode = statusCode;
		}
	}

	/// <summary>
	/// Represents a collection of <see cref="UploadDownloadItem"/>'s withing an upload or download operation.
	/// </summary>
	public class UploadDownloadItemCollection : List<UploadDownloadItem> 
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UploadDownloadItemCollection"/> class.
		/// </summary>
		public UploadDownloadItemCollection()
		{
		}
	}

	/// <summary>
	/// Represnts a collection of <see cref="UploadDownloadResultItem"/>'s within an upload or download operation.
	/// </summary>
	public class UploadDownloadResultItemCollection : List<UploadDownloadResultItem>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UploadDownloadResultItemCollection"/> class.
		/// </summary>
		public UploadDownloadResultItemCollection()
		{
		}
	}
}
