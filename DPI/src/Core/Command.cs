/*
 * Holds a named command with its request and response parameter collections, raising
 * PropertyChanged whenever the name or either collection is replaced. The constructor starts both
 * collections empty. Dispose clears and drops them, so Requests and Responses return null
 * afterwards.
 */
using System;
using System.ComponentModel;

// ReSharper disable once CheckNamespace
namespace SOLRELIO.Core
{
  public abstract class Command:ICommand, INotifyPropertyChanged, IDisposable
  {
    protected RequestParameterCollection _Requests;
    protected ResponseParameterCollection _Responses;

    public string Name
    {
      get { return this._Name; }
      set
      {
        this._Name = value;
        this.OnPropertyChanged("Name");
      }
    }

    public RequestParameterCollection Requests
    {
      get { return this._Requests; }
      set
      {
        // Only replacing the whole collection notifies listeners; adding or removing parameters
        // inside it raises nothing here.
        this._Requests = value;
        OnPropertyChanged("Requests");
      }
    }

    public ResponseParameterCollection Responses
    {
      get { return this._Responses; }
      set
      {
        this._Responses = value;
        OnPropertyChanged("Responses");
      }
    }

    private string _Name = string.Empty;

    public Command()
    {
      this._Requests = new RequestParameterCollection();
      this._Responses = new ResponseParameterCollection();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string info)
    {
      // With no handler attached, the notification is skipped.
      if (PropertyChanged != null)
        this.PropertyChanged(this, new PropertyChangedEventArgs(info));
    }

    #region IDisposable Members
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool isDisposable)
    {
      // With false, nothing is released; only the true path empties both collections.
      if (isDisposable)
      {
        if (this._Requests != null)
        {
          this._Requests.Clear();
          this._Requests = null;
        }

        if (this._Responses != null)
        {
          this._Responses.Clear();
          this._Responses = null;
        }
      }
    }
    #endregion
  }
}
