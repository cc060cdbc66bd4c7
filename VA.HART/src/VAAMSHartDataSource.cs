namespace PRINENOR.Hart
{
    using System;
    using System.Collections.Generic;
    using SOLRELIO;
    using SOLRELIO.Common;
    using SOLRELIO.DortaTro;

    /// <summary>
    /// PRINENOR Hart Data Source
    /// </summary>
    public class VAAMSHartDataSource : VAHartDataSource, IAMSDataSource
    {
        #region Private Field

        /// <summary>
        /// OPC Client group Collection.
        /// key : GroupName;
        /// Value OPCClientGroup
        /// </summary>
        private Dictionary<string, OPCClientGroup> _OPCClientgroupCollection = new Dictionary<string, OPCClientGroup>();

	#endregion Private Field

        #region Public Properties

        /// <summary>
        /// Gets or sets the OPC Client group collection.
        /// key : GroupName;
        /// Value OPCClientGroup
        /// </summary>
        /// <value>The OPC Client group collection.</value>
        public Dictionary<string, OPCClientGroup> OPCClientgroupCollection
        {
            get
            {
                return this._OPCClientgroupCollection;
            }

            set
            {
                // The setter stores the given dictionary as it is, null included, and any groups
                // held in the previous dictionary are no longer reachable here.
                this._OPCClientgroupCollection = value;
            }
        }

	#endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VAAMSHartDataSource"/> class.
        /// </summary>
        public VAAMSHartDataSource()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VAAMSHartDataSource"/> class.
        /// </summary>
        /// <param name="connectionProperties">The connection properties.</param>
        public VAAMSHartDataSource(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
            // Assigned again after the base constructor, so the properties are set even if the
            // base does not store them.
            base.ConnectionProperties = connectionProperties;
        }

	#endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// This method is used to initialize.
        /// </summary>
        /// <returns>Status of the operation</returns>
        public override DiagnosticInfo Initialize()
        {
            // The returned status is always Good, whatever the steps below do short of throwing.
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo(StatusCode.Good);

            // The channel is requested only when one was set earlier; the following steps still
            // run without it.
            if (_Channel != null)
            {
                _Channel.RequestChannel(this);
            }

            this.InitializeData();
            // Order matters: data is initialised before the register range is read, and the raw
            // command group is added last when the channel is a master channel.
            this.GetRegisterRange();
            if (_Channel is AMSChannelMaster)
            {
                this.AddRawHartCommand();
            }
            return diagnosticInfo;
        }

        /// <summary>
        /// This method is used to initialize.
        /// </summary>
        /// <param name="channel">AMS channel</param>
        public void Initialize(IAMSChannel channel)
        {
            // The channel is stored before use so AddRawHartCommand can later cast it; the server
            // takes this source's connection properties.
            _Channel = channel;
            channel.Server.ConnectionProperties = this.ConnectionProperties;
            // The server's connection properties are in place before RequestChannel runs.
            channel.RequestChannel(this);
            // Unlike the parameterless Initialize, this overload neither loads register ranges nor
            // adds the raw command group.
            this.InitializeData();
        }

        /// <summary>
        /// This method is used to add the Raw Hart Command.
        /// </summary>
        public void AddRawHartCommand()
        {
            // Needs an AMSChannelMaster; with any other channel, or none, the cast gives null and
            // the next member access throws.
            AMSChannelMaster amsChannelMaster = _Channel as AMSChannelMaster;
            OPCClientGroup opcGrp = new OPCClientGroup();
            // The same name is used for the server group created next and as the first argument of
            // the single item.
            opcGrp.GroupName = "RawHartCmd";
            opcGrp.Group = amsChannelMaster.Server.CreateGroup(opcGrp.GroupName);
            // The item ID is the device's HART_UNIQUE_ID with "HART_Frame" appended; the key must
            // exist in the server's connection properties.
            string commandname = String.Concat(amsChannelMaster.Server.ConnectionProperties["HART_UNIQUE_ID"], "HART_Frame");
            opcGrp.ItemCollection = new List<OPCClientSideItem>();
            opcGrp.ItemCollection.Add(new OPCClientSideItem("RawHartCmd", commandname));
            amsChannelMaster.Server.AddRawHartCmd(ref opcGrp);
            // The group is stored on the server after AddRawHartCmd, which takes it by ref and may
            // replace it.
            amsChannelMaster.Server.RawCmdOPCClientGrp = opcGrp;
        }

	#endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// This method is used to Dispose.
        /// </summary>
        /// <param name="disposing">Disposable flag</param>
        protected override void Dispose(bool disposing)
        {
            // Adds no cleanup of its own; the group collection and the channel are left as they
            // are.
            base.Dispose(disposing);
        }

	#endregion Protected Methods
    }
}
