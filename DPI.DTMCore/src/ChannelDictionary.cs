using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Jigfdt.Fdt100;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// This class represents a Item object inside the ChannelDictionary
    /// </summary>
    public class ChannelItem : IDisposable
    {
        #region Private variables

        /// <summary>
        /// Starts as empty rather than null, and Dispose returns it to empty.
        /// </summary>
        private string _Name = string.Empty;
        private Jigfdt.Fdt100.IFdtChannel _Channel;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets the Channel Name
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Gets and sets the IFdtChannel
        /// </summary>
        public IFdtChannel Channel
        {
            get { return _Channel; }
            set { _Channel = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ChannelItem class
        /// </summary>
        /// <param name="key">unique name for the channel</param>
        /// <param name="channel">IFdtChannel</param>
        public ChannelItem(string key, IFdtChannel channel)
        {
            // No check is made here. ChannelDictionary.Add rejects a null or empty key before it
            // creates an item, but any other caller can pass any key or a null channel.
            _Name = key;
            _Channel = channel;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose the underlying resources of the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implements the Dispose pattern to dispose the underlying resources of the object
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // If an earlier release left a nonzero count, _Channel is kept, so a second
                // Dispose call releases the same wrapper again.
                if (_Channel != null)
                {
                    // ReleaseComObject returns the remaining runtime callable wrapper count; the
                    // reference is cleared only when that count reaches zero.
                    int objCount = Marshal.ReleaseComObject(_Channel);
                    if (objCount == 0)
                    {
                        _Channel = null;
                    }
                }

                // Reset the name
                _Name = string.Empty;
            }
        }

        #endregion
    }

    /// <summary>
    /// This class represents a Protocol type dictionary that is used as a collection object
    /// This class implements the FDT 1.2 Specification
    /// </summary>
    public class ChannelDictionary : IFdtChannelCollection, System.Collections.IEnumerable, IDisposable
    {
        #region Private variables

        /// <summary>
        /// List of Channels
        /// </summary>
        private List<ChannelItem> _Items;

        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ChannelDictionary class
        /// </summary>
        public ChannelDictionary()
        {
            _Items = new List<ChannelItem>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Number of Channel items in the collection
        /// </summary>
        public int Count
        {
            get { return _Items.Count; }
        }

        #endregion


        #region IFdtChannelCollection Members


        /// <summary>
        /// Enumerator to iterate the collection
        /// </summary>
        /// <returns></returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            // A fresh list is built on every call and entries that are null are skipped, so later
            // changes to the dictionary do not affect an enumeration already taken.
            List<IFdtChannel> channels = new List<IFdtChannel>();
            foreach (ChannelItem channel in _Items)
            {
                if (channel != null)
                {
                    // Only null items are skipped. An item whose Channel is null still adds a null
                    // entry, so the enumeration yields one value per stored item.
                    channels.Add(channel.Channel);
                }
            }

            System.Collections.IEnumerator enumerator = channels.GetEnumerator() as System.Collections.IEnumerator;
            if (enumerator == null)
            {
                Log.Error("ChannelDictionary::GetEnumerator: Couldn't find the channels,enumerator pointer is Null");
            }

            return enumerator;
        }

        #endregion


        #region Methods

        /// <summary>
        /// Index property to get IFdtChannel of the requested index
        /// </summary>
        /// <param name="pvarIndex"></param>
        /// <returns></returns>
        public IFdtChannel get_Item(ref object pvarIndex)
        {
            IFdtChannel  channel = null;

            if (pvarIndex == null)
            {
                Log.Error(string.Format("ChannelDictionary::get_Item: pvarIndex pointer is Null and returning null", ""));
                return channel;
            }

            //Get the Channel Item 
            ChannelItem channelItem = null;
            // A string argument is looked up by channel name; any other type is converted to text
            // and treated as a position.
            if (pvarIndex is string)
            {
                string key = pvarIndex as string;

                // Names are compared with ==, which is ordinal and case sensitive. A numeric
                // string such as "2" is matched only as a name, never as a position.
                channelItem = (from I in _Items
                               where I.Name == key
                               select I).FirstOrDefault();
            }
            else
            {
                // Any boxed integer works as a position because its ToString text is parsed back.
                // For example, a boxed long 3 gives "3" and selects the third item, while 2.5
                // fails to parse.
                int channelIndex = 0;
                //Since index tells us the position in the collection then we can do the following
                if (int.TryParse(pvarIndex.ToString(), out channelIndex))
                {
                    // Positions are one based as in COM collections: with three channels, 1 to 3
                    // are valid, and 0 or 4 gives null.
                    if (channelIndex > 0 && channelIndex <= _Items.Count)
                    {
                        channelItem = _Items[channelIndex - 1];
                    }
                }
                else
                {
                    Log.Error(string.Format("ChannelDictionary::get_Item:Failed to get IFdtChannel is failed. Unable to get the channel index from pvarIndex {0}. ", pvarIndex));
                }
            }

            if (channelItem == null)
            {
                // An unknown name, an out-of-range position and unparseable text all end here, so
                // the caller gets null in all three cases.
                Log.Error(string.Format("ChannelDictionary::get_Item: IFdtChannel is not found for pvarIndex {0}", pvarIndex));
            }
            else
            {
                channel = channelItem.Channel;
            }

            return channel;
        }

        /// <summary>
        /// Adds the channel to the collection
        /// If the item already exists we will not add it
        /// </summary>
        /// <param name="key">Unique key for this channel</param>
        /// <param name="fdtChannel">IFdtChannel</param>
        public void Add(string key, IFdtChannel fdtChannel)
        {
            // Null or empty keys are rejected, so a channel with no name is never stored.
            if (string.IsNullOrEmpty(key))
            {
                Log.Error("ChannelDictionary::Add: Unable to add channel. Channel key is empty");
                return;
            }

            // A duplicate key is logged and the new channel is dropped, leaving the first one
            // stored under that name.
            if (!Exist(key))
            {
                // fdtChannel is stored as given, including null. Such an item still counts toward
                // Count and takes up a position.
                ChannelItem channelItem = new ChannelItem(key, fdtChannel);
                _Items.Add(channelItem);

                Log.Debug(string.Format("ChannelDictionary::Add: Channel is added with key {0}", key));
            }
            else
            {
                Log.Debug(string.Format("ChannelDictionary::Add: Unable to add channel. A Channel already exist with key {0}", key));
            }
        }

        /// <summary>
        /// Removes the channel with the matching key value
        /// </summary>
        /// <param name="key"></param>
        public void Remove(string key)
        {
            if (Exist(key))
            {
                // Add never stores two items with the same name, so this first match is the only
                // one.
                ChannelItem channelItem = (from CI in _Items
                                           where CI.Name == key
                                           select CI).FirstOrDefault();

                // Removal only detaches the item; the COM channel is not released here, unlike in
                // Dispose.
                _Items.Remove(channelItem);
                Log.Debug(string.Format("ChannelDictionary::Remove: Channel with key {0} is removed", key));
            }
            else
            {
                // A null key also ends here, because Add only stores items with non-empty names.
                Log.Error(string.Format("ChannelDictionary::Remove: Unable to remove the channel, because the key {0} is not exist", key));
            }
        }

        /// <summary>
        /// Removes all the channels in the collection
        /// </summary>
        public void RemoveAll()
        {
            // Clear does not dispose the items, so their COM references stay held.
            _Items.Clear();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks whether channel with the given key exist
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool Exist(string key)
        {
            // Add and Remove both use this check, so key equality is the same ordinal,
            // case-sensitive test everywhere. For example, "Pump" and "pump" are separate
            // channels.
            return (from I in _Items
                    where I.Name == key
                    select I).FirstOrDefault() != null;
        }
        #endregion Methods

        #region IDisposable Members

        /// <summary>
        /// Dispose the underlying resources of the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implements the Dispose pattern to dispose the underlying resources of the object
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each item releases its COM channel before the list is dropped, and _Items is set
                // to null afterwards, so the dictionary cannot be used after Dispose.
                foreach (ChannelItem I in _Items)
                {
                    if (I != null)
                    {
                        // This is the only path in the class that releases the COM channels.
                        // Remove and RemoveAll leave them held.
                        I.Dispose();
                    }
                }

                _Items.Clear();
                _Items = null;
            }
        }

        #endregion
    }
}
