using System;

namespace SOLRELIO.Common
{
    /// <summary>
    /// Constaints class to FDA Statuscodes
    /// </summary>
    public static class FDAStatusCodes
    {

        /// <summary>
        /// Status code for Good response.
        /// </summary>
        public const uint Good = 0;


        /// <summary>
        /// Status code for Cancelled response.
        /// </summary>
        public const uint Cancelled = 0x00000002;


        /// <summary>
        /// Status code for a failed transaction.
        /// </summary>
        public const uint TransactionFailed = 0x00000003;


        /// <summary>
        /// Status code for Aborted response.
        /// </summary>
        public const uint Aborted = 0x00000004;


        /// <summary>
        /// Status code when the device is in write protect.
        /// </summary>
        public const byte DeviceInWriteProtect = 0x00000007;


        /// <summary>
        /// Status code when the device parameter set version is not compatible.
        /// </summary>
        public const byte DeviceParameterSetVersionNotCompatible = 0x00000008;


        /// <summary>
        /// Status code for a peripheral communication error.
        /// </summary>
        public const uint PeriPheralCommunicationError = 0x00000009;


        /// <summary>
        /// Status code when the device communication encryption is not working.
        /// </summary>
        public const byte DeviceCommunicationEncryptionNotWorking = 0x0000000A;


        /// <summary>
        /// Status code when reading the device register map is not working.
        /// </summary>
        public const byte DeviceRegisterMapReadingNotWorking = 0x0000000B;


        /// <summary>
        /// Status code for DR dead response.
        /// </summary>
        public const uint DRDead = 0x00000023;


        /// <summary>
        /// Status code for a calibration running error.
        /// </summary>
        public const uint CalibrationRunningError = 0x00000032;


        /// <summary>
        /// The operation failed completely.
        /// </summary>
        public const uint Bad = 0x80000000;


        /// <summary>
        /// The aggregate configuration is not valid for the specified node.
        /// </summary>
        public const uint BadAggregateConfigurationRejected = 0x80DA0000;


        /// <summary>
        /// <para>An inconsistency was detected in the list of inputs</para>
        /// <para>an example would be a negative value for percent bad for interpolated </para>
        /// <para>data</para>
        /// </summary>
        public const uint BadAggregateInvalidInputs = 0x80D60000;


        /// <summary>
        /// The requested number of aggregates does not match the requested number of nodes.
        /// </summary>
        public const uint BadAggregateListMismatch = 0x80D40000;


        /// <summary>
        /// <para>One or more aggregates requested are not supported for this timeval.</para>
        /// <para>Example:</para>
        /// <para>DefaultAggregateConfiguration.TreatUncertainAsBad = False</para>
        /// <para>is not supported on servers that always treat uncertain as bad.</para>
        /// </summary>
        public const uint BadAggregateNotSupported = 0x80D50000;


        /// <summary>
        /// The signature generated with the client certificate is missing or invalid.
        /// </summary>
        public const uint BadApplicationSignatureInvalid = 0x80580000;


        /// <summary>
        /// Required arguments are missing.
        /// </summary>
        public const uint BadArgumentsMissing = 0x80760000;


        /// <summary>
        /// <para>The attribute is not supported for the specified Node.</para>
        /// </summary>
        public const uint BadAttributeIdInvalid = 0x80350000;


        /// <summary>
        /// <para>
        /// The value in the Integervalue field is outside of the definition of the bound 
        /// specified in the Timevalue field.
        /// </para>
        /// <para>
        ///  For example, either the original data is missing for the bound, or if the a...
        /// </para>
        /// <para>or if exact checking is omitted and multiple bounding values are found.</para>
        /// </summary>
        public const uint BadBoundNotFound = 0x80D70000;


        /// <summary>
        /// This Bounding value is not supported for this aggregate.
        /// </summary>
        public const uint BadBoundNotSupported = 0x80D80000;


        /// <summary>
        /// The browse direction is invalid.
        /// </summary>
        public const uint BadBrowseDirectionInvalid = 0x804D0000;


        /// <summary>
        /// <para>The browse name is duplicated</para>
        /// </summary>
        public const uint BadBrowseNameDuplicated = 0x80610000;


        /// <summary>
        /// The browse name is not valid.
        /// </summary>
        public const uint BadBrowseNameInvalid = 0x80600000;


        /// <summary>
        /// <para>
        /// The host name used to connect does not match a host name in the certificate.
        /// </para>
        /// </summary>
        public const uint BadCertificateHostNameInvalid = 0x80160000;


        /// <summary>
        /// <para>
        /// The certificate provided as a parameter is not valid.
        /// </para>
        /// </summary>
        public const uint BadCertificateInvalid = 0x80120000;


        /// <summary>
        /// It was not possible to determine if the issuer certificate has been revoked.
        /// </summary>
        public const uint BadCertificateIssuerRevocationUnknown = 0x801C0000;


        /// <summary>
        /// <para>
        /// The certificate issuer has been revoked.
        /// </para>
        /// </summary>
        public const uint BadCertificateIssuerRevoked = 0x801E0000;


        /// <summary>
        /// <para>
        /// The issuer certificate has expired or is not yet valid.
        /// </para>
        /// </summary>
        public const uint BadCertificateIssuerTimeInvalid = 0x80150000;


        /// <summary>
        /// The issuer certificate may not be used for the requested operation.
        /// </summary>
        public const uint BadCertificateIssuerUseNotAllowed = 0x80190000;


        /// <summary>
        /// <para>
        /// It was not possible to determine if the certificate has been revoked.
        /// </para>
        /// </summary>
        public const uint BadCertificateRevocationUnknown = 0x801B0000;


        /// <summary>
        /// The certificate has been revoked by the issuer.
        /// </summary>
        public const uint BadCertificateRevoked = 0x801D0000;


        /// <summary>
        /// <para>
        /// The certificate has expired or is not yet valid.
        /// </para>
        /// </summary>
        public const uint BadCertificateTimeInvalid = 0x80140000;


        /// <summary>
        /// <para>
        /// The certificate is not trusted.
        /// </para>
        /// </summary>
        public const uint BadCertificateUntrusted = 0x801A0000;


        /// <summary>
        /// The URI does not meet the requirements defined by the security policy.
        /// </summary>
        public const uint BadCertificateUriInvalid = 0x80170000;


        /// <summary>
        /// The certificate may not be used for the requested operation.
        /// </summary>
        public const uint BadCertificateUseNotAllowed = 0x80180000;


        /// <summary>
        /// A low level communication error occurred.
        /// </summary>
        public const uint BadCommunicationError = 0x80050000;


        /// <summary>
        /// <para>The condition is already disabled.</para>
        /// </summary>
        public const uint BadConditionAlreadyDisabled = 0x80980000;


        /// <summary>
        /// <para>The condition is already enabled.</para>
        /// </summary>
        public const uint BadConditionAlreadyEnabled = 0x80CC0000;


        /// <summary>
        /// <para>The condition is already shelved.</para>
        /// </summary>
        public const uint BadConditionAlreadyShelved = 0x80D10000;


        /// <summary>
        /// <para>The condition branch has already been acknowledged.</para>
        /// </summary>
        public const uint BadConditionBranchAlreadyAcked = 0x80CF0000;


        /// <summary>
        /// <para>The condition branch has already been confirmed.</para>
        /// </summary>
        public const uint BadConditionBranchAlreadyConfirmed = 0x80D00000;


        /// <summary>
        /// <para>
        /// The condition is disabled.
        /// </para>
        /// </summary>
        public const uint BadConditionDisabled = 0x80990000;


        /// <summary>
        /// <para>The condition is not currently shelved.</para>
        /// </summary>
        public const uint BadConditionNotShelved = 0x80D20000;


        /// <summary>
        /// The server has been configured with inconsistent values.
        /// </summary>
        public const uint BadConfigurationError = 0x80890000;


        /// <summary>
        /// <para>The network connection has been closed.</para>
        /// </summary>
        public const uint BadConnectionClosed = 0x80AE0000;


        /// <summary>
        /// Could not establish a network connection to remote server.
        /// </summary>
        public const uint BadConnectionRejected = 0x80AC0000;


        /// <summary>
        /// <para>The content filter is not valid.</para>
        /// </summary>
        public const uint BadContentFilterInvalid = 0x80480000;


        /// <summary>
        /// <para>The continuation point provided is no longer valid.</para>
        /// </summary>
        public const uint BadContinuationPointInvalid = 0x804A0000;


        /// <summary>
        /// The data encoding is invalid.
        /// </summary>
        public const uint BadDataEncodingInvalid = 0x80380000;


        /// <summary>
        /// Only the Default XML and Default Binary encodings are suppored.
        /// </summary>
        public const uint BadDataEncodingUnsupported = 0x80390000;


        /// <summary>
        /// <para>The data was lost due to a previously reported error.</para>
        /// </summary>
        public const uint BadDataLost = 0x809D0000;


        /// <summary>
        /// Unrecognized data type id.
        /// </summary>
        public const uint BadDataTypeIdUnknown = 0x80110000;


        /// <summary>
        /// <para>No data exists for the requested time range or event filter.</para>
        /// </summary>
        public const uint BadDataUnavailable = 0x809E0000;


        /// <summary>
        /// <para>The deadband filter is not valid.</para>
        /// </summary>
        public const uint BadDeadbandFilterInvalid = 0x808E0000;


        /// <summary>
        /// <para>Base error code for all decoding errors.</para>
        /// </summary>
        public const uint BadDecodingError = 0x80070000;


        /// <summary>
        /// <para>There has been a failure in the device/data source.</para>
        /// </summary>
        public const uint BadDeviceFailure = 0x808B0000;


        /// <summary>
        /// The method cannot be called because there is no dialog active.
        /// </summary>
        public const uint BadDialogNotActive = 0x80CD0000;


        /// <summary>
        /// The dialog condition is not expecting a response.
        /// </summary>
        public const uint BadDialogResponseInvalid = 0x80CE0000;


        /// <summary>
        /// Disconnect.
        /// </summary>
        public const uint BadDisconnect = 0x80AD0000;


        /// <summary>
        /// The endpoint does not have a valid discovery URL.
        /// </summary>
        public const uint BadDiscoveryUrlMissing = 0x80510000;


        /// <summary>
        /// <para>The reference type between the nodes is already defined.</para>
        /// </summary>
        public const uint BadDuplicateReferenceNotAllowed = 0x80660000;


        /// <summary>
        /// <para>Base error code for all encoding errors.</para>
        /// </summary>
        public const uint BadEncodingError = 0x80060000;


        /// <summary>
        /// <para>The request message size exceeds limits set by the server.</para>
        /// </summary>
        public const uint BadEncodingLimitsExceeded = 0x80080000;


        /// <summary>
        /// <para>The value is due to the end of the stream.</para>
        /// </summary>
        public const uint BadEndOfStream = 0x80B00000;


        /// <summary>
        /// <para>The entry already exists.</para>
        /// </summary>
        public const uint BadEntryExists = 0x809F0000;


        /// <summary>
        /// <para>The event filter is not valid.</para>
        /// </summary>
        public const uint BadEventFilterInvalid = 0x80470000;


        /// <summary>
        /// <para>
        /// The specified event id is not recognized.
        /// </para>
        /// </summary>
        public const uint BadEventIdUnknown = 0x809A0000;


        /// <summary>
        /// <para>The event cannot be acknowledged.</para>
        /// </summary>
        public const uint BadEventNotAcknowledgeable = 0x80BB0000;


        /// <summary>
        /// The stream did not return all data requested.
        /// </summary>
        public const uint BadExpectedStreamToBlock = 0x80B40000;


        /// <summary>
        /// The referenced element is not a valid element in the content filter.
        /// </summary>
        public const uint BadFilterElementInvalid = 0x80C40000;


        /// <summary>
        /// The referenced literal is not a valid value.
        /// </summary>
        public const uint BadFilterLiteralInvalid = 0x80C50000;


        /// <summary>
        /// <para>The server does not support the requested content filter.</para>
        /// </summary>
        public const uint BadFilterNotAllowed = 0x80450000;


        /// <summary>
        /// <para>The number of operands provided for the filter operator was less than expected.</para>
        /// </summary>
        public const uint BadFilterOperandCountMismatch = 0x80C30000;


        /// <summary>
        /// The operand used in a content filter is not valid.
        /// </summary>
        public const uint BadFilterOperandInvalid = 0x80490000;


        /// <summary>
        /// <para>The operator used in a content filter is not valid.</para>
        /// </summary>
        public const uint BadFilterOperatorInvalid = 0x80C10000;


        /// <summary>
        /// <para>The operator used in a content filter is not supported.</para>
        /// </summary>
        public const uint BadFilterOperatorUnsupported = 0x80C20000;


        /// <summary>
        /// History update or read not supported for one or more of the nodes or
        /// operation cannot be performed on the referenced node due to its type.
        /// </summary>
        public const uint BadHistoryOperationInvalid = 0x80710000;


        /// <summary>
        /// History update or read not supported for one or more of the nodes.
        /// </summary>
        public const uint BadHistoryOperationUnsupported = 0x80720000;


        /// <summary>
        /// The server does not support changing the user identity assigned to the session.
        /// </summary>
        public const uint BadIdentityChangeNotSupported = 0x80C60000;


        /// <summary>
        /// <para>The user identity token is not valid.</para>
        /// </summary>
        public const uint BadIdentityTokenInvalid = 0x80200000;


        /// <summary>
        /// The user identity token is not supported.
        /// </summary>
        public const uint BadIdentityTokenRejected = 0x80210000;


        /// <summary>
        /// <para>The syntax of the index range parameter is invalid.</para>
        /// </summary>
        public const uint BadIndexRangeInvalid = 0x80360000;


        /// <summary>
        /// <para> No data exists within the range of indexes specified.</para>
        /// </summary>
        public const uint BadIndexRangeNoData = 0x80370000;


        /// <summary>
        /// <para>The specified client profile is not supported by any the server.</para>
        /// </summary>
        public const uint BadInsufficientClientProfile = 0x807C0000;


        /// <summary>
        /// <para>Base error code for all non-communication errors in the server.</para>
        /// </summary>
        public const uint BadInternalError = 0x80020000;


        /// <summary>
        /// <para>The value for an argument is not valid.</para>
        /// </summary>
        public const uint BadInvalidArgument = 0x80AB0000;


        /// <summary>
        /// <para>
        /// The server does not allow this type of self reference on this node.
        /// </para>
        /// </summary>
        public const uint BadInvalidSelfReference = 0x80670000;


        /// <summary>
        /// <para>The operation cannot be completed because the object is closed, uninitialized or in some other invalid state.</para>
        /// </summary>
        public const uint BadInvalidState = 0x80AF0000;


        /// <summary>
        /// The future dated timestamp is outside limits.
        /// </summary>
        public const uint BadInvalidTimestamp = 0x80230000;


        /// <summary>
        /// The timestamp argument is not valid.
        /// </summary>
        public const uint BadInvalidTimestampArgument = 0x80BD0000;


        /// <summary>
        /// <para>The Maxvalue age is not a valid timevalue.</para>
        /// <para>
        /// <para>Example:</para>
        /// <para>Maxvalue age &lt; 0</para>
        /// <para>
        /// See PercentDataBoundTimestamp for header maxvalue age behavior when
        /// server datatypes Timestamp, ServerTimestamp, SourceTimestamp are requested.
        /// </para>
        /// </para>
        /// </summary>
        public const uint BadMaxAgeInvalid = 0x80700000;


        /// <summary>
        /// <para>The operation could not complete because the maximum number of allowed connections has been reached.</para>
        /// </summary>
        public const uint BadMaxConnectionsReached = 0x80B70000;


        /// <summary>
        /// <para>The requested message is no longer available.</para>
        /// </summary>
        public const uint BadMessageNotAvailable = 0x807B0000;


        /// <summary>
        /// <para>The method is not valid.</para>
        /// </summary>
        public const uint BadMethodInvalid = 0x80750000;


        /// <summary>
        /// <para>
        /// The monitored item filter parameter is not valid.
        /// </para>
        /// </summary>
        public const uint BadMonitoredItemFilterInvalid = 0x80430000;


        /// <summary>
        /// <para>The server does not support the requested monitored item filter.</para>
        /// </summary>
        public const uint BadMonitoredItemFilterUnsupported = 0x80440000;


        /// <summary>
        /// <para>The monitoring item id does not refer to a valid monitored item.</para>
        /// </summary>
        public const uint BadMonitoredItemIdInvalid = 0x80420000;


        /// <summary>
        /// <para>The monitoring mode is invalid.</para>
        /// </summary>
        public const uint BadMonitoringModeInvalid = 0x80410000;


        /// <summary>
        /// <para>Communication with the data source is defined</para>
        /// </summary>
        public const uint BadNoCommunication = 0x80310000;


        /// <summary>
        /// <para>The operation could not be processed because all continuation points have been allocated.</para>
        /// </summary>
        public const uint BadNoContinuationPoints = 0x804B0000;


        /// <summary>
        /// <para>See [Part 4] for an explanation of the exact meaning to the server.</para>
        /// </summary>
        public const uint BadNoData = 0x809B0000;


        /// <summary>
        /// <para>No data is currently available for reading from a non-blocking stream.</para>
        /// </summary>
        public const uint BadNoDataAvailable = 0x80B10000;


        /// <summary>
        /// <para>The attributes for the Node are invalid.</para>
        /// </summary>
        public const uint BadNodeAttributesInvalid = 0x80620000;


        /// <summary>
        /// <para>The NodeClass value is not valid.</para>
        /// </summary>
        public const uint BadNodeClassInvalid = 0x805F0000;


        /// <summary>
        /// <para>The requested NodeId already exists.</para>
        /// </summary>
        public const uint BadNodeIdExists = 0x805E0000;


        /// <summary>
        /// <para>The syntax of the Nodeid is invalid.</para>
        /// </summary>
        public const uint BadNodeIdInvalid = 0x80330000;


        /// <summary>
        /// <para>The requested NodeId is reserved or not allowed by the server.</para>
        /// </summary>
        public const uint BadNodeIdRejected = 0x805D0000;


        /// <summary>
        /// <para>The Node id refers to a Node that does not exist in the server address space.</para>
        /// </summary>
        public const uint BadNodeIdUnknown = 0x80340000;


        /// <summary>
        /// <para>The client does not have permission to delete the Node.</para>
        /// </summary>
        public const uint BadNoDeleteRights = 0x80690000;


        /// <summary>
        /// The Node is not part of the view.
        /// </summary>
        public const uint BadNodeNotInView = 0x804E0000;


        /// <summary>
        /// The data or event does not exist.
        /// </summary>
        public const uint BadNoEntryExists = 0x80A00000;


        /// <summary>
        /// <para>The requested operation has no match to return.</para>
        /// </summary>
        public const uint BadNoMatch = 0x806F0000;


        /// <summary>
        /// <para>The server nonce is invalid.</para>
        /// </summary>
        public const uint BadNonceInvalid = 0x80240000;


        /// <summary>
        /// <para>There is no subscription available for this session.</para>
        /// </summary>
        public const uint BadNoSubscription = 0x80790000;


        /// <summary>
        /// <para>
        /// Setting action cannot be completed. The data might not be available over 
        /// the communication link or the device is offline. Please test the 
        /// communication and wait the completion of the initialization.
        /// </para>
        /// </summary>
        public const uint BadNotConnected = 0x808A0000;


        /// <summary>
        /// <para>The requested element cannot be found.</para>
        /// </summary>
        public const uint BadNotFound = 0x803E0000;


        /// <summary>
        /// <para>Nothing to do.</para>
        /// </summary>
        public const uint BadNothingToDo = 0x800F0000;


        /// <summary>
        /// <para>Requested operation is not implemented.</para>
        /// </summary>
        public const uint BadNotImplemented = 0x80400000;


        /// <summary>
        /// <para>The device/data source does not support reading of the Value attribute.</para>
        /// </summary>
        public const uint BadNotReadable = 0x803A0000;


        /// <summary>
        /// <para>
        /// Setting action cannot be completed as this feature is not supported
        /// by the connected device.
        /// </para>
        /// </summary>
        public const uint BadNotSupported = 0x803D0000;


        /// <summary>
        /// The provided node id was not a type definition node id.
        /// </summary>
        public const uint BadNotTypeDefinition = 0x80C80000;


        /// <summary>
        /// <para>The device/data source does not support writing of the value attribute.</para>
        /// </summary>
        public const uint BadNotWritable = 0x803B0000;


        /// <summary>
        /// <para>None of the certificates are valid.</para>
        /// </summary>
        public const uint BadNoValidCertificates = 0x80590000;


        /// <summary>
        /// <para>
        /// Nodeid refers to a node that has been deleted from the server address space.
        /// </para>
        /// </summary>
        public const uint BadObjectDeleted = 0x803F0000;


        /// <summary>
        /// Failed to respond to FDA command request.
        /// </summary>
        public const uint BadOperationAbandoned = 0x80B30000;


        /// <summary>
        /// There are not enough memory for the operation.
        /// </summary>
        public const uint BadOutOfMemory = 0x80030000;


        /// <summary>
        /// <para>The value was out of range.</para>
        /// </summary>
        public const uint BadOutOfRange = 0x803C0000;


        /// <summary>
        /// <para>
        /// The item is disable, remote coding protection prevent to read etc 
        /// (the driver requires extra information to proceed the command.)
        /// </para>
        /// </summary>
        public const uint BadOutOfService = 0x808D0000;


        /// <summary>
        /// <para>The syntax of the parent Nodeid is not valid.</para>
        /// </summary>
        public const uint BadParentNodeIdInvalid = 0x805B0000;


        /// <summary>
        /// Can not connect because version in Hello message is not supported
        /// </summary>
        public const uint BadProtocolVersionUnsupported = 0x80BE0000;


        /// <summary>
        /// May be returned if a query is overly complex or really just plain wrong.
        /// </summary>
        public const uint BadQueryTooComplex = 0x806E0000;


        /// <summary>
        /// <para>
        /// The reference type does not support the reference to an external server (bu
        /// t the reference requests it).
        /// </para>
        /// </summary>
        public const uint BadReferenceLocalOnly = 0x80680000;


        /// <summary>
        /// <para>The requested reference type is not allowed.</para>
        /// </summary>
        public const uint BadReferenceNotAllowed = 0x805C0000;


        /// <summary>
        /// <para>The reference type id does not refer to a valid reference type node.</para>
        /// </summary>
        public const uint BadReferenceTypeIdInvalid = 0x804C0000;


        /// <summary>
        /// The refresh cannot start because there is already a refresh in progress
        /// </summary>
        public const uint BadRefreshInProgress = 0x80970000;


        /// <summary>
        /// <para>The request was cancelled by the client.</para>
        /// </summary>
        public const uint BadRequestCancelledByClient = 0x802C0000;


        /// <summary>
        /// <para>This indicates that the request has been cancelled</para>
        /// <para>on the server due to a higher priority request.</para>
        /// </summary>
        public const uint BadRequestCancelledByRequest = 0x805A0000;


        /// <summary>
        /// <para> The header for the request is missing or invalid.</para>
        /// </summary>
        public const uint BadRequestHeaderInvalid = 0x802A0000;


        /// <summary>
        /// Processing interrupted TID by user or by expiring of a command.
        /// </summary>
        public const uint BadRequestInterrupted = 0x80840000;


        /// <summary>
        /// Timeout occurred while processing the request.
        /// </summary>
        public const uint BadRequestTimeout = 0x80850000;


        /// <summary>
        /// The request was not send due to the server reception limits.
        /// </summary>
        public const uint BadRequestTooLarge = 0x80B80000;


        /// <summary>
        /// The type of the message in the request header not valid.
        /// </summary>
        public const uint BadRequestTypeInvalid = 0x80530000;


        /// <summary>
        /// <para>An operating system resource is not available.</para>
        /// </summary>
        public const uint BadResourceUnavailable = 0x80040000;


        /// <summary>
        /// The request was not send due to the reception limits of the client.
        /// </summary>
        public const uint BadResponseTooLarge = 0x80B90000;


        /// <summary>
        /// <para>The secure channel has been closed.</para>
        /// </summary>
        public const uint BadSecureChannelClosed = 0x80860000;


        /// <summary>
        /// <para>The secure channel id is not recognized.</para>
        /// </summary>
        public const uint BadSecureChannelIdInvalid = 0x80220000;


        /// <summary>
        /// <para>The security token is no longer valid.</para>
        /// </summary>
        public const uint BadSecureChannelTokenUnknown = 0x80870000;


        /// <summary>
        /// Verification of security-based signatures has detected invalid values.
        /// </summary>
        public const uint BadSecurityChecksFailed = 0x80130000;


        /// <summary>
        /// The server does not supports the requested security mode.
        /// </summary>
        public const uint BadSecurityModeRejected = 0x80540000;


        /// <summary>
        /// The server does not support the requested security settings.
        /// </summary>
        public const uint BadSecurityPolicyRejected = 0x80550000;


        /// <summary>
        /// No file pointer could be retrieved from the semaphorFilePath.
        /// </summary>
        public const uint BadSempahoreFileMissing = 0x80520000;


        /// <summary>
        /// The device is reporting a failure hardware.
        /// </summary>
        public const uint BadSensorFailure = 0x808C0000;


        /// <summary>
        /// <para>The sequence number is not recognized.</para>
        /// </summary>
        public const uint BadSequenceNumberInvalid = 0x80880000;


        /// <summary>
        /// The sequence number is unknown to the server.
        /// </summary>
        public const uint BadSequenceNumberUnknown = 0x807A0000;


        /// <summary>
        /// <para>The server has stopped and cannot process any requests.</para>
        /// </summary>
        public const uint BadServerHalted = 0x800E0000;


        /// <summary>
        /// The server index is not valid.
        /// </summary>
        public const uint BadServerIndexInvalid = 0x806A0000;


        /// <summary>
        /// <para>No server name is specified in the request.</para>
        /// </summary>
        public const uint BadServerNameMissing = 0x80500000;


        /// <summary>
        /// <para>The server is not available - maybe using in proc service and is still starting.</para>
        /// </summary>
        public const uint BadServerNotConnected = 0x800D0000;


        /// <summary>
        /// <para>The server URI is not valid</para>
        /// </summary>
        public const uint BadServerUriInvalid = 0x804F0000;


        /// <summary>
        /// <para>The operation is not supported.</para>
        /// </summary>
        public const uint BadServiceUnsupported = 0x800B0000;


        /// <summary>
        /// <para>The session was closed by the client.</para>
        /// </summary>
        public const uint BadSessionClosed = 0x80260000;


        /// <summary>
        /// <para>The session id is not valid.</para>
        /// </summary>
        public const uint BadSessionIdInvalid = 0x80250000;


        /// <summary>
        /// <para>The session cannot be used because ActivateSession has not been successfully called.</para>
        /// </summary>
        public const uint BadSessionNotActivated = 0x80270000;


        /// <summary>
        /// <para>The shelving time is outside the range allowed by the server.</para>
        /// </summary>
        public const uint BadShelvingTimeOutOfRange = 0x80D30000;


        /// <summary>
        /// <para>The operation was cancelled beacuse the application is shutting down.</para>
        /// </summary>
        public const uint BadShutdown = 0x800C0000;


        /// <summary>
        /// <para>The syntax of the source Nodeid is invalid.</para>
        /// </summary>
        public const uint BadSourceNodeIdInvalid = 0x80640000;


        /// <summary>
        /// <para>The request cannot be processed because the conditions is not in an active branch.</para>
        /// </summary>
        public const uint BadStateNotActive = 0x80BF0000;


        /// <summary>
        /// <para>The request could not be processed because it specified a structure with missing members.</para>
        /// </summary>
        public const uint BadStructureMissing = 0x80460000;


        /// <summary>
        /// <para>The subscription id is not valid.</para>
        /// </summary>
        public const uint BadSubscriptionIdInvalid = 0x80280000;


        /// <summary>
        /// <para>The syntax of the method is invalid.</para>
        /// </summary>
        public const uint BadSyntaxError = 0x80B60000;


        /// <summary>
        /// <para>The syntax of the target Nodeid is invalid.</para>
        /// </summary>
        public const uint BadTargetNodeIdInvalid = 0x80650000;


        /// <summary>
        /// The endpoint URL is not valid.
        /// </summary>
        public const uint BadTcpEndpointUrlInvalid = 0x80830000;


        /// <summary>
        /// An unexpected error occurred - huge buffer, registry error, etc.
        /// </summary>
        public const uint BadTcpInternalError = 0x80820000;


        /// <summary>
        /// The length of the incoming data is larger than the allowed.
        /// </summary>
        public const uint BadTcpMessageTooLarge = 0x80800000;


        /// <summary>
        /// The request message type is not valid.
        /// </summary>
        public const uint BadTcpMessageTypeInvalid = 0x807E0000;


        /// <summary>
        /// <para>There are not enough resources to process the request.</para>
        /// </summary>
        public const uint BadTcpNotEnoughResources = 0x80810000;


        /// <summary>
        /// The secure channel id is not recognized.
        /// </summary>
        public const uint BadTcpSecureChannelUnknown = 0x807F0000;


        /// <summary>
        /// The server cannot process the request because it is too busy.
        /// </summary>
        public const uint BadTcpServerTooBusy = 0x807D0000;


        /// <summary>
        /// <para>The operation timed out.</para>
        /// </summary>
        public const uint BadTimeout = 0x800A0000;


        /// <summary>
        /// <para>The requested timestamp is not supported.</para>
        /// </summary>
        public const uint BadTimestampNotSupported = 0x80A10000;


        /// <summary>
        /// <para>The timestamps to return parameter is invalid.</para>
        /// </summary>
        public const uint BadTimestampsToReturnInvalid = 0x802B0000;


        /// <summary>
        /// <para>The operation produced to many matches.</para>
        /// <para>The view must filter out some of the nodes.</para>
        /// </summary>
        public const uint BadTooManyMatches = 0x806D0000;


        /// <summary>
        /// The server has reached its maximum number of requests.
        /// </summary>
        public const uint BadTooManyOperations = 0x80100000;


        /// <summary>
        /// <para>The server has reached its maximum number of queued publish requests.</para>
        /// </summary>
        public const uint BadTooManyPublishRequests = 0x80780000;


        /// <summary>
        /// The server has reached its maximum number of sessions.
        /// </summary>
        public const uint BadTooManySessions = 0x80560000;


        /// <summary>
        /// The server has reached its maximum number of subscriptions.
        /// </summary>
        public const uint BadTooManySubscriptions = 0x80770000;


        /// <summary>
        /// <para>The type definition node id does not reference a valid type node.</para>
        /// </summary>
        public const uint BadTypeDefinitionInvalid = 0x80630000;


        /// <summary>
        /// <para>Requested value type not match any node value type.</para>
        /// </summary>
        public const uint BadTypeMismatch = 0x80740000;


        /// <summary>
        /// <para>
        /// An unexpected error occurred.
        /// </para>
        /// </summary>
        public const uint BadUnexpectedError = 0x80010000;


        /// <summary>
        /// <para>The message was not recognized.</para>
        /// </summary>
        public const uint BadUnknownResponse = 0x80090000;


        /// <summary>
        /// User does not have permission to perform the requested operation.
        /// </summary>
        public const uint BadUserAccessDenied = 0x801F0000;


        /// <summary>
        /// <para>The user token signature is missing or invalid.</para>
        /// </summary>
        public const uint BadUserSignatureInvalid = 0x80570000;


        /// <summary>
        /// <para>The view id does not refer to a valid view node.</para>
        /// </summary>
        public const uint BadViewIdUnknown = 0x806B0000;


        /// <summary>
        /// <para>The view parameters are not consistent with each other.</para>
        /// </summary>
        public const uint BadViewParameterMismatch = 0x80CA0000;


        /// <summary>
        /// <para>The view timestamp is not available or not suppported.</para>
        /// </summary>
        public const uint BadViewTimestampInvalid = 0x80C90000;


        /// <summary>
        /// The view version is not available or not supported.
        /// </summary>
        public const uint BadViewVersionInvalid = 0x80CB0000;


        /// <summary>
        /// Waiting for the server to obtain values from the underlying data source.
        /// </summary>
        public const uint BadWaitingForInitialData = 0x80320000;


        /// <summary>
        /// <para>The request timed out while waiting for a response.</para>
        /// </summary>
        public const uint BadWaitingForResponse = 0x80B20000;


        /// <summary>
        /// <para>The call would block but the operation was performed in non-blocking mode.</para>
        /// </summary>
        public const uint BadWouldBlock = 0x80B50000;


        /// <summary>
        /// <para>The server does not support writing the combination of value, status and timestamps provided.</para>
        /// </summary>
        public const uint BadWriteNotSupported = 0x80730000;


        /// <summary>
        /// <para>The operation is not finished and needs to be called again.</para>
        /// </summary>
        public const uint GoodCallAgain = 0x00A90000;


        /// <summary>
        /// <para>
        /// The value written was accepted but was clamped.
        /// </para>
        /// </summary>
        public const uint GoodClamped = 0x00300000;


        /// <summary>
        /// <para>The communication layer has raised an event.</para>
        /// </summary>
        public const uint GoodCommunicationEvent = 0x00A70000;


        /// <summary>
        /// <para>The processing will complete asynchronously.</para>
        /// </summary>
        public const uint GoodCompletesAsynchronously = 0x002E0000;


        /// <summary>
        /// <para>
        /// The data value was ignored.
        /// </para>
        /// </summary>
        public const uint GoodDataIgnored = 0x00D90000;


        /// <summary>
        /// <para>The data or event was successfully inserted into the historical database.</para>
        /// </summary>
        public const uint GoodEntryInserted = 0x00A20000;


        /// <summary>
        /// <para>There was already an entry at the timestamp requested and it was replaced</para>
        /// </summary>
        public const uint GoodEntryReplaced = 0x00A30000;


        /// <summary>
        /// <para>The value has been overridden.</para>
        /// </summary>
        public const uint GoodLocalOverride = 0x00960000;


        /// <summary>
        /// <para>More data is available.</para>
        /// </summary>
        public const uint GoodMoreData = 0x00A60000;


        /// <summary>
        /// <para>No data exists for the requested time range or event filter.</para>
        /// </summary>
        public const uint GoodNoData = 0x00A50000;


        /// <summary>
        /// <para>
        /// A time out occurred and the Server for a non-critical reason 
        /// </para>
        /// </summary>
        public const uint GoodNonCriticalTimeout = 0x00AA0000;


        /// <summary>
        /// <para>The client has specified sampling at a rate faster than the source can support.</para>
        /// </summary>
        public const uint GoodOverload = 0x002F0000;


        /// <summary>
        /// <para>This means that not all of the results could be returned to the client.</para>
        /// </summary>
        public const uint GoodResultsMayBeIncomplete = 0x00BA0000;


        /// <summary>
        /// <para>The system is shutting down.</para>
        /// </summary>
        public const uint GoodShutdownEvent = 0x00A80000;


        /// <summary>
        /// <para>The subscription was transferred to another session.</para>
        /// </summary>
        public const uint GoodSubscriptionTransferred = 0x002D0000;


        /// <summary>
        /// The value is uncertain for an unspecified reason.
        /// </summary>
        public const uint Uncertain = 0x40000000;


        /// <summary>
        /// <para>The value is derived from a sub-normal number of data values.</para>
        /// </summary>
        public const uint UncertainDataSubNormal = 0x40A40000;


        /// <summary>
        /// The value is uncertain because the value is outside the terminal or product limits.
        /// </summary>
        public const uint UncertainEngineeringUnitsExceeded = 0x40940000;


        /// <summary>
        /// <para>The value is an initial value for a variable that normally receives its value from another variable.</para>
        /// </summary>
        public const uint UncertainInitialValue = 0x40920000;


        /// <summary>
        /// Whatever was updating this value has stopped doing so.
        /// </summary>
        public const uint UncertainLastUsableValue = 0x40900000;


        /// <summary>
        /// <para>The value is uncertain because a communication error occurred and a previous usable value is available.</para>
        /// </summary>
        public const uint UncertainNoCommunicationLastUsableValue = 0x408F0000;


        /// <summary>
        /// <para>One or more of the individual nodes were skipped.</para>
        /// </summary>
        public const uint UncertainNotAllNodesAvailable = 0x40C00000;


        /// <summary>
        /// <para>The server was not able to delete all target references.</para>
        /// </summary>
        public const uint UncertainReferenceNotDeleted = 0x40BC0000;


        /// <summary>
        /// <para>The reference points to a node in another server.</para>
        /// </summary>
        public const uint UncertainReferenceOutOfServer = 0x406C0000;


        /// <summary>
        /// <para>The sensor reading the value is not accurate.</para>
        /// </summary>
        public const uint UncertainSensorNotAccurate = 0x40930000;


        /// <summary>
        /// <para>The value is derived from multiple sources and has less than the required number of good sources.</para>
        /// </summary>
        public const uint UncertainSubNormal = 0x40950000;


        /// <summary>
        /// <para>The value is a substitute value.</para>
        /// </summary>
        public const uint UncertainSubstituteValue = 0x40910000;


        /// <summary>
        /// MODBUS Exception Code 2: Device received a command with a register address that does not match address range.
        /// </summary>
        public const uint IllegalDataAddressValue = 0x4090FFFE;


        /// <summary>
        /// MODBUS Exception Code 6: The slave is engaged in processing a long-duration command.
        /// </summary>
        public const uint SlaveDeviceBusy = 0x40910002;
    }
}
