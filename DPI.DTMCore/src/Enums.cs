using System;
using System.ComponentModel;

namespace SOLRELIO.DTM
{
    #region Enums
    /// <summary>
    /// All channels supported by SOLRELIO FDT core
    /// </summary>
    public enum Protocols
    {
        /// <summary>
        /// Each Description holds the protocol identifier as a GUID string, so renaming or
        /// reordering members leaves the identifier attached to its protocol.
        /// </summary>
        [Description("036D1498-387B-11D4-86E1-00E0987270B9")]
        HART,

        [Description("74D29D22-F752-40EF-A747-ACA72C791155")]
        HART_Wireless,

        [Description("D122D172-F0C7-4B03-965B-512CD4C0871E")]
        HART_IP,

        [Description("036D1499-387B-11D4-86E1-00E0987270B9")]
        Profibus,

        [Description("036D1691-387B-11D4-86E1-00E0987270B9")]
        FoundationFieldbus,

        [Description("6CD80F51-019D-4E60-AEAC-B10144943B4B")]
        EtherNetIP,

        /// <summary>
        /// CI devices; their bus-category ID is not known here, so the name stands as the ID.
        /// </summary>
        CI
    }

    /// <summary>
    /// DTM application ID's
    /// </summary>
    public enum FDTApplicationId
    {
        /// <summary>
        /// Single-bit values so several application IDs can be combined in one mask; zero means
        /// none chosen.
        /// </summary>
        fdtnoAppIdSelected = 0,
        /// <summary>
        /// No [Flags] attribute is set, so IDs are combined with bitwise OR and tested with a mask;
        /// fdtDiagnosis | fdtObserve is 0x0014, which ToString prints as "20".
        /// </summary>
        fdtOfflineParameterize = 0x0001,
        fdtOnlineParameterize = 0x0002,
        fdtDiagnosis = 0x0004,
        fdtManagement = 0x0008,
        fdtObserve = 0x0010,
        fdtForce = 0x0020,
        fdtAssetManagement = 0x0040,
        fdtAuditTrail = 0x0080,
        fdtAdjustSetValue = 0x0100,
        fdtConfiguration = 0x0200,
        fdtOfflineCompare = 0x0400,
        /// <summary>
        /// The next free single bit is 0x1000; reusing a value would make two IDs indistinguishable
        /// in a mask.
        /// </summary>
        fdtOnlineCompare = 0x0800,
    }

    /// <summary>
    /// DTM operating phases
    /// </summary>
    public enum FDTOperationPhase
    {
        /// <summary>
        /// Explicit numbers fix each phase to its integer value, so members must not be renumbered.
        /// </summary>
        NoOperationPhaseSelected = 0,
        /// <summary>
        /// NotSupported is kept apart from 0, so "no phase chosen" and "phase not supported" stay
        /// distinct values.
        /// </summary>
        NotSupported = 1,
        Engineering = 2,
        Commissioning = 3,
        Runtime = 4,
        Service = 5,
    }

    /// <summary>
    /// User level definition
    /// </summary>
    public enum FDTUserLevel
    {
        /// <summary>
        /// Levels rise from 0 to 5, so code can compare them numerically; keep the order when
        /// adding levels.
        /// </summary>
        observer = 0,
        /// <summary>
        /// The @ prefix lets the reserved word "operator" serve as a member name.
        /// </summary>
        @operator = 1,
        maintenance = 2,
        planningEngineer = 3,
        fdtoemService = 4,
        fdtadministrator = 5
    }

    /// <summary>
    /// Enum which defines audit log varius types
    /// </summary>
    public enum AuditLogType
    {
        FUNCTION_EVENT,
        VARIABLE_EVENT,
        DEVICE_STATUS_EVENT
    }

    /// <summary>
    /// DTM state machine states
    /// </summary>
    public enum DTMState
    {
        /// <summary>
        /// Values follow declaration order, so inserting a state shifts every later number.
        /// </summary>
        Up,
        /// <summary>
        /// Up is 0, so an unset DTMState reads as Up; counting on from there, Running is 4 and
        /// Zombie is 11.
        /// </summary>
        NewCreated,
        NewEnabled,
        ExistingCreated,
        Running,
        Configured,
        CommunicationSet,
        GoingOnline,
        GoingOffline,
        Online,
        Destroyed,
        Zombie
    }

    /// <summary>
    /// Flag for compare result
    /// </summary>
    public enum DTMCompareStatusFlag
    {
        /// <summary>
        /// equal is 0, so a compare status left at its default reads as equal.
        /// </summary>
        equal,
        notEqual
    }

    /// <summary>
    /// Lock status of DataSet
    /// </summary>
    public enum DataSetStatus
    {
        /// <summary>
        /// Tells apart an unlocked set, one locked by this instance and one locked by another
        /// owner.
        /// </summary>
        DataSetNotLocked,
        /// <summary>
        /// DataSetNotLocked is 0, the default for an unset status.
        /// </summary>
        DataSetLockedByOwn,
        DataSetLockedByOthers
    }

    /// <summary>
    /// All communication errors supported by DTM
    /// </summary>
    public enum DTMCommunicationError
    {
        /// <summary>
        /// Lowercase names, like equal and notEqual above, are kept as written; changing the case
        /// changes the text ToString produces.
        /// </summary>
        abort,
        /// <summary>
        /// abort is 0, so an unset error value reads as abort rather than unknownError, which is 6.
        /// </summary>
        busy,
        invalidCommunicationReference,
        noConnection,
        noParallelServices,
        noPendingRequest,
        unknownError,
        timeout,
        dtmSpecific,
        notSupportedFeature,
        sequenceTimeExpired
    }

    /// <summary>
    /// Communication status
    /// </summary>
    public enum CommunicationStatus
    {
        /// <summary>
        /// NotConnected is 0, so an unset status reads as not connected.
        /// </summary>
        NotConnected,
        Connected,
        Aborted,
        InvalidDevice,
        TransactionNotPossible
    }

    /// <summary>
    /// Channel types supported
    /// </summary>
    public enum ChannelType
    {
        DefaultChannel,
        PersistenceChannel
    }

    #endregion
}
