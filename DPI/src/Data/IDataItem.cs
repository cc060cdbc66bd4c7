/*
 * Disposable named data item holding a user value and a device value, producing formatted text, a
 * writable value and an item to read.
 */
using System;
using SOLRELIO.Common;

namespace SOLRELIO.Data
{
    public interface IDataItem : IDisposable
    {
        string Name { get; }
        string Text { get; }
        object UserValue { get; set; }
        bool IsDeviceItem { get; }
        void SetUserValue(object value);
        void SetDeviceValue(ItemValueResult itemValueResult);
        void ForceSetDeviceValue(ItemValueResult itemValueResult);
        string GetFormatedText();
        ItemValue GetWritableValue();
        Item GetItemToRead();
    }
}
