/*
 * Represents one device opened under a parent object and keeps two caches: the blocks it reports
 * and the parameters read from it. Open runs only while ud is zero, and on success it calls
 * Update, which fetches the block list, matches each entry to an existing Block, creates Blocks
 * for new entries and closes Blocks no longer reported. The parameter readers call Open, query the
 * object's size and type through nifb, build the object with Parameter.CreateInstance, fill in
 * name, size and parent, then call SetElementName and Read before caching it. CloseChildren closes
 * every block and empties the block list.
 */
using System;
using System.Collections;
using System.Text;
using NationalInstruments.FieldBus.ExceptionHandler;
using NationalInstruments.FieldBus.ParameterHandler;
using NationalInstruments.FieldBus.Wrapper ;
namespace NationalInstruments.FieldBus {
	public class Vfd: FBObject , IParameter {
		////////////////////////////////////////////////////////////////////////
		//VFD Propertis
		internal string tag = "" ;
		public string Tag {
			get {
				return tag ;
			}
		}
		
		internal string vendor = "" ;
		public string Vendor {
			get {
				return vendor ;
			}
		}
		
		internal string model = "" ;
		public string Model {
			get {
				return model ;
			}
		}
		
		internal string revision = "" ;
		public string Revision {
			get {
				return revision ;
			}
		}
		
		////////////////////////////////////////////////////////////////////////
		//VFD Attributes
		internal short odVersion ;
		public short ODVersion {
			get {
				return odVersion ;
			}
		}

		internal ushort numberOfTransducerBlocks ;
		public ushort NumberOfTransducerBlocks {
			get {
				return numberOfTransducerBlocks ;
			}
		}

		internal ushort numberOfFunctionBlocks ;
		public ushort NumberOfFunctionBlocks {
			get {
				return numberOfFunctionBlocks ;
			}
		}

		internal ushort numberOfActionObjects ;
		public ushort NumberOfActionObjects {
			get {
				return numberOfActionObjects ;
			}
		}

		internal ushort numberOfLinkObjects ;
		public ushort NumberOfLinkObjects {
			get {
				return numberOfLinkObjects ;
			}
		}

		internal ushort numberOfAlertObjects ;
		public ushort NumberOfAlertObjects {
			get {
				return numberOfAlertObjects ;
			}
		}

		internal ushort numberOfTrendObjects ;
		public ushort NumberOfTrendObjects {
			get {
				return numberOfTrendObjects ;
			}
		}

		internal ushort numberOfDomainObjects ;
		public ushort NumberOfDomainObjects {
			get {
				return numberOfDomainObjects ;
			}
		}

		internal ushort numberOfTotalObjects ;
		public ushort NumberOfTotalObjects {
			get {
				return numberOfTotalObjects ;
			}
		}

		////////////////////////////////////////////////////////////////////////
		//Lists of blocks and parameters
		private ArrayList blocks = new ArrayList();
		/// <summary>
		/// Returns the list object itself, not a copy, so callers see every change that Update and
		/// CloseChildren make to it.
		/// </summary>
		public ArrayList Blocks {
			get {
				return blocks;
			}
		}							

		/// <summary>
		/// Cache of parameters built by the two readers. Update clears it, and only
		/// ReadParameterByName searches it; ReadParameterByIndex appends without looking.
		/// </summary>
		private ArrayList parameters = new ArrayList();
		
		////////////////////////////////////////////////////////////////////////
		//Operations defined in Parent
		override public void Update () {
			ErrorCode status;
			nifBlockInfo_t[] data = null;

			// Every status other than E_OK throws, so the reconciliation below only runs once the
			// array has been filled.
			status = (ErrorCode)nifb.nifGetBlockList (ud, 7, out data);
			switch (status) {
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_COMM_ERROR:
					throw new FBCommunicationErrorException() ;
				case ErrorCode.E_OBSOLETE_DESC:
					throw new FBObsoleteDescriptorException() ;
				case ErrorCode.E_RESOURCES:
					throw new FBResourceException() ;
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException() ;
				case ErrorCode.E_BAD_DEVICE_DATA:
					throw new FBBadDeviceDataException() ;
				case ErrorCode.E_SERVER_CONNECTION_LOST:
					throw new FBServerConnectionLostException() ;
				default:
					throw new FBUnknownException() ;
			}

			//Reset parameters 
			parameters.Clear() ;

			//Mark all known blocks as stale
			foreach (Block b in blocks) {
				// Every known block starts out as stale. A matching entry below marks it alive
				// again, and blocks still stale at the end are closed and removed.
				b.isAlive = false ;
			}
			int count ;
			// Cleared after each entry so that a match for one entry does not carry over to the
			// next.
			bool findFlag = false;
			foreach (nifBlockInfo_t p in data) {
				//Search for a block previously found.
				foreach (Block b in blocks) {
					// A block is identified by four fields: ddItem, type, ordinal number and start
					// index. On a match only the tag is refreshed, and the same Block object is
					// kept. If a block returns with a new tag, its existing instance is renamed.
					// If its start index changes, it counts as a new block, and the old instance
					// is closed.
					if (b.ddItem == p.ddItem && 
						(int)b.Type == p.blockType && 
						b.OrdinalNumber == p.ordNum &&
						b.StartIndex == p.startIndex) {
						b.tag = p.fbTag.TrimEnd() ;		
						b.isAlive = true ;
						findFlag = true ;
						break ;
					}
				}
				//If we cant find a new block, create an instance to add it.
				if (!findFlag)  {
					// Copies every reported field into a fresh Block and makes this Vfd its
					// parent. The new Block is added to the list immediately, so later entries in
					// the same array can match it.
					Block newBlock = new Block() ;
					newBlock.ddItem = p.ddItem ;
					newBlock.ddName = p.ddName ;
					newBlock.ddRevision = p.ddRev ;
					newBlock.executionTime = p.executionTime ;
					newBlock.nextBlockToExecute = p.nextFb ;
					newBlock.numberOfParameters = p.numParams ;
					newBlock.numberOfView3 = p.numView3 ;
					newBlock.numberOfView4 = p.numView4 ;
					newBlock.ordinalNumber = p.ordNum ;
					newBlock.periodExecution = p.periodExecution ;
					newBlock.profile = p.profile ;
					newBlock.profileRevision = p.profileRev ;
					newBlock.startIndex = p.startIndex ;
					newBlock.startViewIndex = p.startViewIndex ;
					newBlock.tag = p.fbTag.TrimEnd() ;		
					newBlock.type = (BlockType)p.blockType ;
					newBlock.parent = this ;
					blocks.Add (newBlock) ; 
				}
				//Reset the flag.
				findFlag = false ;
			}
			//Release unnecessary blocks
			for (count = blocks.Count - 1; count >= 0; count--) {
				// Walking backwards lets RemoveAt run without shifting entries not yet visited.
				// Example: with three blocks where indexes 0 and 2 are stale, index 2 is removed
				// first, then index 0.
				if (!(blocks[count] as Block).isAlive) {
					(blocks[count] as Block).Close() ;
					blocks.RemoveAt (count);
				}
			} 
		}

		override public void Open() {
			// Once ud is nonzero, Open returns at once. Repeated calls from the lookup and reader
			// methods therefore never refresh the block list; only a direct call to Update does
			// that.
			if (ud != 0) {
				return;
			}
			ErrorCode status ;
			// Opens ordinal 0 under the parent's ud. On success the block list is filled straight
			// away, and Update may itself throw. Several statuses are grouped with the default
			// case and raise FBUnknownException.
			status = (ErrorCode)nifb.nifOpenVfd (parent.ud, interMac.NIFB_ORDINAL(0), out ud);
			switch (status) {
				case ErrorCode.E_OK:
					Update () ; 
					break;
				case ErrorCode.E_BAD_ARGUMENT:
				case ErrorCode.E_OTHER:
				case ErrorCode.E_TIMEOUT:
				case ErrorCode.E_NOT_FOUND:
					throw new FBUnknownException() ;
				case ErrorCode.E_MULTIPLE:
					throw new FBMultipleException() ;
				case ErrorCode.E_RESOURCES:
					throw new FBResourceException() ;
				case ErrorCode.E_SM_NOT_OPERATIONAL:
					throw new FBSmNotOperationalException() ;
				case ErrorCode.E_OBSOLETE_DESC:
					throw new FBObsoleteDescriptorException() ;
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException() ;
				case ErrorCode.E_COMM_ERROR:
					throw new FBCommunicationErrorException() ;
				case ErrorCode.E_BAD_DEVICE_DATA:
					throw new FBBadDeviceDataException() ;
				case ErrorCode.E_SERVER_CONNECTION_LOST:
					throw new FBServerConnectionLostException() ;
				default:
					throw new FBUnknownException() ;
			} 
		}

		/// <summary>
		/// Lists only the device properties and object counts, one per line; blocks and parameters
		/// are not included.
		/// </summary>
		override public string ToString () {
			StringBuilder sb = new StringBuilder();
			sb.Append ("VFD Property") ;
			sb.Append ("\nTag=") ;
			sb.Append (tag);
			sb.Append ("\nVendor=") ;
			sb.Append (vendor);
			sb.Append ("\nModel=") ;
			sb.Append (model);
			sb.Append ("\nRevision=") ;
			sb.Append (revision);
			sb.Append ("\nODVersion=") ;
			sb.Append (odVersion);
			sb.Append ("\nNumberOfTransducerBlocks=") ;
			sb.Append (numberOfTransducerBlocks);
			sb.Append ("\nNumberOfFunctionBlocks=") ;
			sb.Append (numberOfFunctionBlocks);
			sb.Append ("\nNumberOfActionObjects=") ;
			sb.Append (numberOfActionObjects) ;
			sb.Append ("\nNumberOfLinkObjects=") ;
			sb.Append (numberOfLinkObjects);
			sb.Append ("\nNumberOfAlertObjects=") ;
			sb.Append (numberOfAlertObjects) ;
			sb.Append ("\nNumberOfTrendObjects=") ;
			sb.Append (numberOfTrendObjects) ;
			sb.Append ("\nNumberOfDomainObjects=") ;
			sb.Append (numberOfDomainObjects) ;
			sb.Append ("\nNumberOfTotalObjects=") ;
			sb.Append (numberOfTotalObjects) ;
			sb.Append ("\n") ;
			return sb.ToString () ;
		}

		////////////////////////////////////////////////////////////////////////
		//Utility Method
		public Block GetBlockByTag (string tag) {
			// A null tag is rejected before Open runs, so it never triggers a device call.
			if (tag == null) {
				throw new ArgumentNullException () ;
			}
			// Loads the block list on first use; after that the cached list is searched as it
			// stands.
			this.Open();
			foreach (Block b in blocks) {
				// Only trailing whitespace is trimmed from the argument. The stored tags were
				// trimmed the same way in Update, so "FB1  " matches a block tagged "FB1", but "
				// FB1" does not.
				if (tag.TrimEnd() == b.Tag) {
					return b ;
				}
			}
			throw new FBNotFoundException() ;
		}
		
		/// <summary>
		/// Returns the first block with the given ordinal number and throws FBNotFoundException
		/// when none matches.
		/// </summary>
		public Block GetBlockByOrdinalNumber (int ordinalNumber) {
			this.Open();
			foreach (Block b in blocks) {
				if (ordinalNumber == b.OrdinalNumber) {
					return b ;
				}
			}
			throw new FBNotFoundException() ;
		}

		////////////////////////////////////////////////////////////////////////
		//Parameter Handling
		public Parameter ReadParameterByName (string name) {
			// A null name raises FBNotFoundException, where GetBlockByTag raises
			// ArgumentNullException for a null tag.
			if (name == null) {
				throw new FBNotFoundException();
			}
			this.Open();
			//Search a parameter from parameter list.			
			foreach (Parameter p in parameters) {
				// The name is compared exactly as passed, while stored names are trimmed below. A
				// request for "PV " therefore misses a cached "PV" and builds a new object.
				if (p.Name == name) {
					return p ;
				}
			}
			//If not found, make an instance of it.
			ErrorCode status ;
			// The size query and then the type query must both succeed before any object is
			// created; any failure throws and leaves the cache unchanged.
			status = (ErrorCode)nifb.nifGetObjectSize (ud, name, out short size) ;
			switch (status) {
				case ErrorCode.E_OK :
					break ;
				case ErrorCode.E_NOT_FOUND :
					throw new FBNotFoundException() ;
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException() ;
				case ErrorCode.E_SYMBOL_FILE_NOT_FOUND :
					throw new FBSymbolFileNotFoundException() ;
				case ErrorCode.E_MULTIPLE :
					throw new FBMultipleException() ;
				case ErrorCode.E_OBSOLETE_DESC :
					throw new FBObsoleteDescriptorException() ;
				case ErrorCode.E_SERVER_CONNECTION_LOST :
					throw new FBServerConnectionLostException() ;
				default:
					throw new FBUnknownException();
			}
			status = (ErrorCode)nifb.nifGetObjectType (ud,name,out nifObjTypeList_t TypeData) ;
			switch (status) {
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_BAD_ARGUMENT:
					throw new FBBadArgumentException();
				case ErrorCode.E_MULTIPLE:
					throw new FBMultipleException();
				case ErrorCode.E_NOT_FOUND:
					throw new FBNotFoundException();
				case ErrorCode.E_RESOURCES:
					throw new FBResourceException();
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException();
				case ErrorCode.E_TIMEOUT:
					throw new FBTimeoutException() ;
				case ErrorCode.E_SERVER_CONNECTION_LOST :
					throw new FBServerConnectionLostException();
				default:
					throw new FBUnknownException();
			}
			//Create a parameter from the parameter factory.
			Parameter newParameter = Parameter.CreateInstance (TypeData, this);
			// Object codes that the factory does not handle come back null and are reported as not
			// found.
			if (newParameter == null) {
				throw new FBNotFoundException();
			}
			// Name, size and parent are all set before SetElementName and Read run, so those
			// overrides see the final values. If Read throws, the object is never added to the
			// cache.
			newParameter.name = name.TrimEnd()  ;
			newParameter.size = size;
			newParameter.parent = this ;
			newParameter.SetElementName();
			newParameter.Read() ;
			parameters.Add (newParameter);
			return newParameter;
		}

		public Parameter ReadParameterByIndex (int index) {
			this.Open () ;
			ErrorCode status;
			// Looks up the object name for the ordinal. Unlike the other error statuses,
			// E_NOT_FOUND is let through without throwing.
			status = (ErrorCode)nifb.nifGetObjectName (ud, interMac.NIFB_ORDINAL(index), out string name) ;
			switch (status) {
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_NOT_FOUND:
					break ;
				case ErrorCode.E_DEVICE_CHANGED :
					throw new FBDeviceChangedException() ;
				case ErrorCode.E_VFD_CHANGED :
					throw new FBVfdChangedException() ;
				case ErrorCode.E_OBSOLETE_BLOCK:
					throw new FBObsoleteBlockException() ;
				case ErrorCode.E_RESOURCES:
					throw new FBResourceException();
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException() ;
				case ErrorCode.E_COMM_ERROR:
					throw new FBCommunicationErrorException() ;
				case ErrorCode.E_SYMBOL_FILE_NOT_FOUND:
					throw new FBSymbolFileNotFoundException() ;
				case ErrorCode.E_BAD_ARGUMENT:
					throw new FBBadArgumentException() ;
				case ErrorCode.E_SERVER_CONNECTION_LOST :
					throw new FBServerConnectionLostException() ;
				default :
					throw new FBUnknownException() ;
			}

			// The looked-up name is replaced by the ordinal form, so the size and type queries and
			// the resulting Name all use the ordinal string.
			name = interMac.NIFB_ORDINAL(index) ;
			status = (ErrorCode)nifb.nifGetObjectSize (ud, name, out short size) ;
			switch (status) {
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_ORDINAL_NUM_OUT_OF_RANGE:
					throw new FBOrdinalNumberOutOfRangeException();
				case ErrorCode.E_OBSOLETE_DESC:
					throw new FBObsoleteDescriptorException();
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException();
				case ErrorCode.E_SERVER_CONNECTION_LOST :
					throw new FBServerConnectionLostException() ;
				case ErrorCode.E_MULTIPLE:
					throw new FBMultipleException() ;
				case ErrorCode.E_NOT_FOUND:
					throw new FBNotFoundException();
				case ErrorCode.E_SYMBOL_FILE_NOT_FOUND:
					throw new FBSymbolFileNotFoundException() ;
				default :
					throw new FBUnknownException() ;
			}
		
			status = (ErrorCode)nifb.nifGetObjectType (ud, name, out nifObjTypeList_t TypeData) ;
			switch (status) {
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_BAD_ARGUMENT:
					throw new FBBadArgumentException();
				case ErrorCode.E_MULTIPLE:
					throw new FBMultipleException() ;
				case ErrorCode.E_NOT_FOUND:
					throw new FBNotFoundException();
				case ErrorCode.E_RESOURCES:
					throw new FBResourceException();
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException();
				case ErrorCode.E_TIMEOUT:
					throw new FBTimeoutException() ;
				case ErrorCode.E_SERVER_CONNECTION_LOST :
					throw new FBServerConnectionLostException() ;
				default :
					throw new FBUnknownException() ;
			}

			// This path repeats the construction steps of ReadParameterByName but never checks the
			// cache first, so each call adds another entry.
			Parameter newParameter = Parameter.CreateInstance (TypeData, this) ;
			if (newParameter == null) {
				throw new FBNotFoundException() ; 
			}
			newParameter.name = name.TrimEnd();
			newParameter.size = size;
			newParameter.parent = this ;
			newParameter.SetElementName();
			newParameter.Read() ;
			parameters.Add (newParameter) ;

			return newParameter ;
		}
		
		////////////////////////////////////////////////////////////////////////
		//Domain Object Handling
		public void DownloadDomain (int domainIndex, string fileName) {
			// Only the file name is null-checked. Open is not called here, so the current ud is
			// passed as it stands.
			if (fileName == null) {
				throw new ArgumentNullException () ;
			}
			// The cast reinterprets a negative index rather than rejecting it: -1 becomes
			// 4294967295.
			ErrorCode status = (ErrorCode)nifb.nifDownloadDomain (ud, (UInt32)domainIndex, fileName);
			switch (status) {
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_RESOURCES:
					throw new FBResourceException();
				case ErrorCode.E_DEVICE_CHANGED:
					throw new FBDeviceChangedException();
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException();
				case ErrorCode.E_VFD_CHANGED:
					throw new FBVfdChangedException();
				case ErrorCode.E_SERVER_CONNECTION_LOST :
					throw new FBServerConnectionLostException() ;
				default:
					throw new FBUnknownException();
			}
		}
		////////////////////////////////////////////////////////////////////////
		//Cosntructor
		internal Vfd() : base () {
		}

		/// <summary>
		/// Closes each block and then empties the list. The parameter cache is left untouched here.
		/// </summary>
		internal override void CloseChildren() {
			foreach (Block b in blocks) {
				b.Close(); 
			}
			blocks.Clear() ;
		}
	}
}
