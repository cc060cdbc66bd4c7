/*
 * A base task object that holds a name, a GUID string identifier, a priority, register counters,
 * an export writer and a status. Each Start overload assigns a fresh GUID to ID and reports true.
 * Stop, Pause, Resume and Abort only set the status field. The data accessors return null or zero
 * in this type, and every method except Dispose() is virtual so derived tasks can supply real
 * work. Disposal follows the standard pattern with an overridable Dispose(bool).
 */
using System;
using System.IO;

using SOLRELIO.Common;

namespace SOLRELIO.UI
{
    /// <summary>
    /// Data Processing & Interface (DPI) Task class.
    /// 
    /// </summary>
    public class DPITask : IDPITask, IDisposable
    {
        // Fields

        private string _Name;
        /// <summary>
        /// Protected so derived tasks can write it directly; the lifecycle methods and the Status
        /// setter are the other ways it changes.
        /// </summary>
        protected SOLRELIOTaskStatus _Status;
        private string _ID;
        private int _Priority;
        private int _TotalRegisterCount;
        private int _ExportedRegisterCount;
        /// <summary>
        /// The writer is only held here; nothing in this class opens, flushes or closes it.
        /// </summary>
        private StreamWriter _File;
        
        // Properties

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public SOLRELIOTaskStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public int Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }

        public int TotalRegisterCount
        {
            get { return _TotalRegisterCount; }
            set { _TotalRegisterCount = value; }
        }

        public int ExportedRegisterCount
        {
            get { return _ExportedRegisterCount; }
            set { _ExportedRegisterCount = value; }
        }

        /// <summary>
        ///  Common data channel read/write (export) file
        /// </summary>
        public StreamWriter ExportFile
        {
            get { return _File; }
            set { _File = value; }
        }
        
        // Constructors

        //
        // DPITask constructor
        //
        public DPITask (string taskName)
        {
            _Name = string.Empty;
            // ID is a placeholder GUID string until one of the Start overloads replaces it.
            _ID = Guid.Empty.ToString();
            _Priority = 4;

            // initial task name which may be modified in DPITask childs task
            _Name = taskName;
        }

        // Methods

        public virtual bool Start ()
        {
            // The task must has default behavior

            _ID = Guid.NewGuid().ToString();

            return true;
        }

        public virtual bool Start(string exportFile)
        {
            // Every Start call, including repeated ones, issues a new ID, so the ID identifies a
            // run rather than the object.
            _ID = Guid.NewGuid().ToString();

            return true;
        }

        public virtual bool Start (bool IsExtractDeviceInfo)
        {
            _ID = Guid.NewGuid().ToString();

            return true;
        }
        
        public virtual bool Stop ()
        {
            _Status = SOLRELIOTaskStatus.Stoped;

            return true;
        }
        
        public virtual void Resume ()
        {
            _Status = SOLRELIOTaskStatus.InProgress;
        }

        public virtual void Pause ()
        {
            _Status = SOLRELIOTaskStatus.Paused;
        }

        public virtual void Abort ()
        {
            _Status = SOLRELIOTaskStatus.Aborted;
        }

        public virtual object GetData()
        {
            return null;
        }

        public virtual object GetData(int startingIndex, int length)
        {
            return null;
        }

        public virtual int GetDataLength()
        {
            return 0;
        }

        /// <summary>
        /// This base version returns Pending without reading _Status, while the Status property
        /// reports the field itself.
        /// </summary>
        public virtual SOLRELIOTaskStatus GetTaskStatus()
        {
            return SOLRELIOTaskStatus.Pending;
        }

        #region IDispose members

        public void Dispose()
        {
            Dispose(true);
            // Derived classes free their resources by overriding Dispose(bool), which this path
            // calls with true.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposable)
        {
        }

        #endregion
    }
}
