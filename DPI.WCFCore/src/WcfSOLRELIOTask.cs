/*
 * Holds a task's name, ID, priority, status and register counts for the service boundary and
 * converts them to and from DPITask. The status is translated through WcfStatus, and the Address
 * field carries the task's TotalRegisterCount in both directions.
 */
using System;
using System.Runtime.Serialization;
using SOLRELIO.Common;
using SOLRELIO.UI;

namespace SOLRELIO.WCFCore
{
    /// <summary>
    /// Task description sent across the service boundary and converted to and from DPITask.
    /// </summary>
    [DataContract]
    public class WcfSOLRELIOTask
    {
	    #region Constructor
	    /// <summary>
	    /// Fills defaults first: ID is Guid.Empty in string form and priority is 4. The name is
	    /// then replaced by taskName as given, including null.
	    /// </summary>
	    public WcfSOLRELIOTask(string taskName)
	    {
		    _Name = string.Empty;
		    _ID = Guid.Empty.ToString();
		    _Priority = 4;

		    _Name = taskName;		
	    }
	    #endregion

	    #region Properties
        private string _Name;
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        protected WcfSOLRELIOTaskStatus _Status;
        [DataMember]
        public WcfSOLRELIOTaskStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        private string _ID;
        [DataMember]
        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        private int _Priority;
        [DataMember]
        public int Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }

        /// <summary>
        /// Filled from and written back to DPITask.TotalRegisterCount by the two converters; no
        /// other field feeds it.
        /// </summary>
        private int _Address;
        [DataMember]
        public int Address
        {
            get { return _Address; }
            set { _Address = value; }
        }

        private int _ExportedRegisterCount;
        [DataMember]
        public int ExportedRegisterCount
        {
            get { return _ExportedRegisterCount; }
            set { _ExportedRegisterCount = value; }
        }

        private int _RegNumber;
        [DataMember]
        public int RegNumber
        {
            get { return _RegNumber; }
            set { _RegNumber = value; }
        }
	    #endregion

        /// <summary>
        /// The name is passed both to the DPITask constructor and to its Name property. Status goes
        /// through WcfStatus.SOLRELIOTaskStatus, which is a plain enum cast.
        /// </summary>
        public DPITask CloneToSOLRELIOTask()
        {
            return new DPITask(Name)
            {
                Name = Name,
                ID = ID,
                Priority = Priority,
                TotalRegisterCount = Address,
                Status = WcfStatus.SOLRELIOTaskStatus(Status),
                ExportedRegisterCount = ExportedRegisterCount,
            };
        }

        /// <summary>
        /// A null task gives null. Otherwise the same fields are copied back, with
        /// TotalRegisterCount stored in Address and the status cast to WcfSOLRELIOTaskStatus.
        /// </summary>
        public static WcfSOLRELIOTask CloneToWcfSOLRELIOTask(DPITask task)
        {
            if (task == null)
            {
                return null;
            }

            return new WcfSOLRELIOTask(task.Name)
            {
                Name = task.Name,
                ID = task.ID,
                Priority = task.Priority,
                Address = task.TotalRegisterCount,
                Status = WcfStatus.WcfSOLRELIOTaskStatus(task.Status),
                ExportedRegisterCount = task.ExportedRegisterCount,
            };
        }
    }
}
