using System.Collections.ObjectModel;

namespace SOLRELIO.DataAccess
{
  public class IOBufferCollection : KeyedCollection<long, IOBuffer>, System.IDisposable
  {
    private long lastKey;

    protected override long GetKeyForItem(IOBuffer item)
    {
      // Runs before the item is stored, so buffers are keyed 1, 2, 3 as added; item.ID is
      // overwritten. Buffers already stored keep their key.
      if (this.Items.Contains(item))
        return item.ID;
      // lastKey only grows, so a removed buffer's key is never reused, and the first buffer added
      // gets key 1.
      long i = ++this.lastKey;
      return item.ID = i;
    }

    #region IDisposable Members

    public void Dispose()
    {
      this.Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposable)
    {
      if (disposable)
        this.ClearItems();
    }

    #endregion
  }
}
