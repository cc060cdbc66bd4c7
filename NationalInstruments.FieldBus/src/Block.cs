/*
 * Represents one block opened under a parent object and keeps a live list of its parameters, read
 * through the nifb calls. Open gets a block descriptor into the inherited ud from the parent's ud
 * and the block's ordinal number, then calls Update. Update queries name, size and type for each
 * ordinal and rebuilds the parameters list with a mark-and-sweep pass. ReadParameterByName and
 * ReadParameterByIndex search that list first. If the parameter isn't there, they query the device
 * and store the result in paramCache. Update empties paramCache, and CloseChildren empties the
 * parameters list.
 */
using System;
using System.Collections;
using System.Text;
using NationalInstruments.FieldBus.Wrapper;
using NationalInstruments.FieldBus.ExceptionHandler;
using NationalInstruments.FieldBus.ParameterHandler;

namespace NationalInstruments.FieldBus
{
   /// <summary>
   /// This class holds a list of parameters and their associated indices.
   /// </summary>
   public class Block : FBObject, IParameter
   {
      /// <summary>
      /// Block tag, empty until assigned; ReadParameterByIndex uses it to build a fallback
      /// parameter name.
      /// </summary>
      internal string tag      = "";
      internal ushort startIndex;
      internal uint ddName;
      internal uint ddItem;
      internal ushort ddRevision;
      internal ushort profile;
      internal ushort profileRevision;
      internal uint executionTime;
      internal uint periodExecution;
      /// <summary>
      /// Sets the upper bound of the ordinal scan in Update; the scan stops one short of this
      /// value.
      /// </summary>
      internal ushort numberOfParameters;
      internal ushort nextBlockToExecute;
      internal ushort startViewIndex;
      internal byte numberOfView3;
      internal byte numberOfView4;
      /// <summary>
      /// Used by Open to address this block under the parent descriptor through NIFB_ORDINAL.
      /// </summary>
      internal ushort ordinalNumber;
      internal BlockType type = default(BlockType);
      /// <summary>
      /// Parameters found by the last Update. Update matches entries by name, type and size, so
      /// matching Parameter objects survive across updates.
      /// </summary>
      private ArrayList parameters = new ArrayList();

      /// <summary>
      /// Parameters found by name or index lookups that Update had not listed. Each Update clears
      /// it.
      /// </summary>
      private ArrayList paramCache = new ArrayList();

      internal Block()
      {
      }

      public string Tag
      {
         get
         {
            return tag;
         }
      }
      public ushort StartIndex
      {
         get
         {
            return startIndex;
         }
      }
      public uint DDName
      {
         get
         {
            return ddName;
         }
      }
      public uint DDItem
      {
         get
         {
            return ddItem;
         }
      }
      public ushort DDRevision
      {
         get
         {
            return ddRevision;
         }
      }
      public ushort Profile
      {
         get
         {
            return profile;
         }
      }
      public ushort ProfileRevision
      {
         get
         {
            return profileRevision;
         }
      }
      public uint ExecutionTime
      {
         get
         {
            return executionTime;
         }
      }
      public uint PeriodExecution
      {
         get
         {
            return periodExecution;
         }
      }
      public ushort NumberOfParameters
      {
         get
         {
            return numberOfParameters;
         }
      }
      public ushort NextBlockToExecute
      {
         get
         {
            return nextBlockToExecute;
         }
      }
      public ushort StartViewIndex
      {
         get
         {
            return startViewIndex;
         }
      }
      public byte NumberOfView3
      {
         get
         {
            return numberOfView3;
         }
      }
      public byte NumberOfView4
      {
         get
         {
            return numberOfView4;
         }
      }
      public ushort OrdinalNumber
      {
         get
         {
            return ordinalNumber;
         }
      }
      public BlockType Type
      {
         get
         {
            return type;
         }
      }
      public ArrayList Parameters
      {
         get
         {
            return parameters;
         }
      }
      /// <summary>
      /// Updates the block. This method scans the VFD for parameter information, which is then stored in the Parameters property.
      /// </summary>
      public override void Update()
      {
         // Refreshes the list without reading any values.
         Update (false);
      }

      /// <summary>
      /// Updates the block and optionally reads the block parameters in one call <see cref="Block.Update()"/> for more details.
      /// </summary>
      /// <param name = "requestRead"></param>
      public void Update(bool requestRead)
      {
         // Cached lookups can be stale after a rescan, so later by-name lookups for unlisted
         // parameters query the device again.
         paramCache.Clear();


         // 1: Mark all old params as obsolete
         foreach (Parameter param in parameters)
         {
            param.isAlive = false;
         }

         // 2: Update the param list
         ErrorCode cmdRet;
         // Scans ordinals 1 through numberOfParameters-1. With numberOfParameters 5, ordinals 1,
         // 2, 3 and 4 are queried. With 0 or 1 nothing is scanned, so step 3 removes every old
         // parameter.
         for (int i=1; i<numberOfParameters; i++)
         {
            string name;
            // The listed error codes throw and abort the whole update. Old parameters are then
            // left marked not alive but are not yet removed.
            cmdRet = (ErrorCode)nifb.nifGetObjectName(ud, interMac.NIFB_ORDINAL(i), out name);
				switch(cmdRet)
				{
					case ErrorCode.E_VFD_CHANGED:
						throw new FBVfdChangedException();
					case ErrorCode.E_DEVICE_CHANGED :
						throw new FBDeviceChangedException();
					case ErrorCode.E_COMM_ERROR :
						throw new FBCommunicationErrorException();
					case ErrorCode.E_OBSOLETE_BLOCK :
						throw new FBObsoleteBlockException();
					case ErrorCode.E_OK:
						break;
					case ErrorCode.E_INVALID_DESCRIPTOR:
						throw new FBInvalidDescriptorException();
					case ErrorCode.E_SERVER_CONNECTION_LOST:
						throw new FBServerConnectionLostException ();
					default:
                  // Any unlisted code keeps going, using the ordinal string from NIFB_ORDINAL as
                  // the parameter name.
                  name = interMac.NIFB_ORDINAL(i);
						break;
				}

				//Get Size
            short index;
            // Unlisted codes skip this ordinal with continue. Its parameter is not added, and an
            // old entry for it stays unmarked and is removed in step 3.
            cmdRet = (ErrorCode)nifb.nifGetObjectSize(ud,name,out index);
            switch(cmdRet)
            {
               case ErrorCode.E_OK:
						break;
               case ErrorCode.E_INVALID_DESCRIPTOR:
                  throw new FBInvalidDescriptorException();
               case ErrorCode.E_SERVER_CONNECTION_LOST :
						throw new FBServerConnectionLostException ();
					case ErrorCode.E_OBSOLETE_DESC:
						throw new FBObsoleteDescriptorException();
               default:
						continue;
            }
	         nifObjTypeList_t newDataType;
				// Unlike the size query, E_OBSOLETE_DESC here is not listed, so it skips the
				// ordinal instead of throwing.
				cmdRet = (ErrorCode)nifb.nifGetObjectType(ud,name,out newDataType);
				switch(cmdRet)
				{
					case ErrorCode.E_OK:
						break;
					case ErrorCode.E_INVALID_DESCRIPTOR:
				      throw new FBInvalidDescriptorException();
					case ErrorCode.E_SERVER_CONNECTION_LOST :
						throw new FBServerConnectionLostException ();
					default:
						continue;
				}
            // A null instance aborts the whole update with FBNotFoundException.
            Parameter param = Parameter.CreateInstance(newDataType, this);
            if (param == null)
            {
               throw new FBNotFoundException();
            }
            // Trailing whitespace is trimmed so name comparisons here and in ReadParameterByName
            // line up.
            param.name = name.TrimEnd();
            param.size = index;
            param.parent = this;
				// index holds the ordinal i, which ReadParameterByIndex later compares against.
				param.index = i;
            param.SetElementName();

            // Look for the same parameter
            bool found = false;
            foreach (Parameter p in parameters)
            {
               // When an equal parameter already exists, the new instance is discarded and the
               // existing object is kept and revived, so references callers hold stay current. Its
               // index is not reassigned.
               if (p.Name == param.Name && p.Type == param.Type && p.Size == param.Size)
               {
                  param = p;
                  found = true;
                  param.isAlive = true;
                  break;
               }
            }
            if (!found)
               parameters.Add(param);
         }

         // 3: Remove all old obsolete parameters
         for (int i=parameters.Count-1; i>=0; i--)
         {
            if (!(parameters[i] as Parameter).isAlive)
            {
               parameters.RemoveAt(i);
            }
         }

         // Reads every surviving parameter. An exception from Read stops the loop, leaving later
         // parameters unread.
         if (requestRead)
         {
            foreach (Parameter param in parameters)
            {
               param.Read();
            }
         }
      }

      public override void Open()
      {
         // A nonzero ud means the block is already open. Open then returns at once and does not
         // run Update again.
         if (ud != 0)
            return;

         // The block is opened through the parent's descriptor by ordinal. Every code other than
         // E_OK throws, and unlisted codes become FBUnknownException.
         ErrorCode cmdRet = (ErrorCode)nifb.nifOpenBlock(parent.ud, interMac.NIFB_ORDINAL(ordinalNumber),out ud);
         switch (cmdRet)
         {
            case ErrorCode.E_NOT_FOUND:
               throw new FBNotFoundException();
            case ErrorCode.E_OBSOLETE_DESC:
               throw new FBObsoleteDescriptorException();
            case ErrorCode.E_COMM_ERROR:
               throw new FBCommunicationErrorException();
            case ErrorCode.E_ORDINAL_NUM_OUT_OF_RANGE:
               throw new FBOrdinalNumberOutOfRangeException();
            case ErrorCode.E_OK:
               break;
            case ErrorCode.E_INVALID_DESCRIPTOR:
               throw new FBInvalidDescriptorException();
            case ErrorCode.E_SERVER_CONNECTION_LOST :
               throw new FBServerConnectionLostException ();
            case ErrorCode.E_RESOURCES :
               throw new FBResourceException();
				case ErrorCode.E_BAD_DEVICE_DATA:
					throw new FBBadDeviceDataException();
				case ErrorCode.E_MULTIPLE : 
					throw new FBMultipleException();
            default:
               throw new FBUnknownException();
         }

         // After a fresh open, the parameter list is built without reading values.
         Update();
      }

      public override string ToString()
      {
         // Builds one "Key=value" line per property, each prefixed by a newline, with a trailing
         // newline at the end.
         StringBuilder s = new StringBuilder();
         s.Append ("Block Property:");
         s.Append ("\nTag=");
         s.Append (tag);
         s.Append ("\nStartIndex=");
         s.Append (startIndex);
         s.Append ("\nDDName=");
         s.Append (ddName);
         s.Append ("\nDDItem=");
         s.Append (ddItem);
         s.Append ("\nDDRev=");
         s.Append (ddRevision);
         s.Append ("\nProfile=");
         s.Append (profile);
         s.Append ("\nProfileRev=");
         s.Append (profileRevision);
         s.Append ("\nExecutionTime=");
         s.Append (executionTime);
         s.Append ("\nPeriodExecution=");
         s.Append (periodExecution);
         s.Append ("\nNumberOfParameters=");
         s.Append (numberOfParameters);
         s.Append ("\nNextFB=");
         s.Append (nextBlockToExecute);
         s.Append ("\nStartViewIndex=");
         s.Append (startViewIndex);
         s.Append ("\nNumberOfView3=");
         s.Append (numberOfView3);
         s.Append ("\nNumberOfView4=");
         s.Append (numberOfView4);
         s.Append ("\nOrdinalNumber=");
         s.Append (ordinalNumber);
         s.Append ("\nType=");
         s.Append (type);
         s.Append ("\n");
         return s.ToString();
      }

      /// <summary>
      /// Reads a parameter whose name is passed in the agrument.  This method namely performs the following tasks;
      /// Calls Open method if a descriptor has not been allocated
      /// Calls the Update method (see <see cref="Block.Update()"/> for more details)
      /// Calls the Read method on the parameter with the corresponding name (see <see cref="Parameter.Read()"/> for more details)
      /// </summary>
      /// <param name = "name"></param>
      /// <returns></returns>
      public Parameter ReadParameterByName(string name)
      {
         // Checked before Open so a null name does not trigger a device open and update.
         if (name == null)
            throw new System.ArgumentNullException ();

         // Opens and updates only on the first call. Afterwards the existing list is searched as
         // it stands.
         Open();

         // Trimmed to match how Update stores names.
         string paramName = name.TrimEnd ();

         //Look in the parameter list first
         foreach (Parameter p in parameters)
         {
            if (paramName == p.Name)
            {
               p.Read();
               return p;
            }
         }

         //We don't have it in the parameter list, look into cache
         foreach (Parameter p in paramCache)
         {
            if (paramName == p.Name)
            {
               p.Read();
               return p;
            }
         }

         //There is no shortcut. Infer from size and type.

         //Get Size
         short index;
         // Unlike Update, every failure here throws. An unknown name gives FBNotFoundException,
         // and unlisted codes give FBUnknownException.
         ErrorCode cmdRet = (ErrorCode)nifb.nifGetObjectSize(ud,paramName,out index);
         switch(cmdRet)
         {
            case ErrorCode.E_NOT_FOUND:
               throw new FBNotFoundException();
            case ErrorCode.E_OBSOLETE_DESC:
               throw new FBObsoleteDescriptorException();
            case ErrorCode.E_OK:
               break;
            case ErrorCode.E_INVALID_DESCRIPTOR:
               throw new FBInvalidDescriptorException();
            case ErrorCode.E_SERVER_CONNECTION_LOST :
               throw new FBServerConnectionLostException ();
            default:
               throw new FBUnknownException();
         }

         //Get Type
         nifObjTypeList_t paramType;
         cmdRet = (ErrorCode)nifb.nifGetObjectType(ud,paramName,out paramType);
         switch(cmdRet)
         {
            case ErrorCode.E_NOT_FOUND:
               throw new FBNotFoundException();
            case ErrorCode.E_OK:
               break;
            case ErrorCode.E_INVALID_DESCRIPTOR:
               throw new FBInvalidDescriptorException();
            case ErrorCode.E_SERVER_CONNECTION_LOST :
               throw new FBServerConnectionLostException ();
            default:
               throw new FBUnknownException();
         }

         // A parameter built here gets no index assigned. It is read before it is cached, so a
         // failed Read leaves the cache unchanged.
         Parameter param = Parameter.CreateInstance(paramType, this);
         if (param == null)
         {
            throw new FBNotFoundException();
         }
         param.name = paramName.TrimEnd();
         param.size = index;
         param.parent = this;
         param.SetElementName();
         param.Read();
         // Added without a duplicate check; the cache search above already missed this name. It
         // stays cached until the next Update.
         paramCache.Add (param);

         return param;
      }

      /// <summary>
      /// Reads a parameter based on its index in the block.
      /// </summary>
      /// <param name = "index"></param>
      /// <returns></returns>
      public Parameter ReadParameterByIndex(int index)
      {
         // Matches against the index that Update stored, which is the scanned ordinal.
         int i = index;
         Open();

         // Check if the Parameter is valid in the parameter list
         foreach(Parameter p in parameters)
         {
            if (p.index == i)
            {
               p.Read();
               return p;
            }
         }

         //Get Name
         string name;
         ErrorCode cmdRet;
			// The index is passed through NIFB_INDEX for the name query. paramCache is not
			// searched first, so a miss in the list always queries the device.
			cmdRet = (ErrorCode)nifb.nifGetObjectName(ud, interMac.NIFB_INDEX(i),out name);

			switch(cmdRet)
			{
				case ErrorCode.E_VFD_CHANGED:
					throw new FBVfdChangedException();
				case ErrorCode.E_DEVICE_CHANGED :
					throw new FBDeviceChangedException();
				case ErrorCode.E_COMM_ERROR :
					throw new FBCommunicationErrorException();
				case ErrorCode.E_OBSOLETE_BLOCK :
					throw new FBObsoleteBlockException();
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException();
				case ErrorCode.E_ORDINAL_NUM_OUT_OF_RANGE:
					// An out-of-range index is reported as not found.
					throw new FBNotFoundException();
				case ErrorCode.E_SERVER_CONNECTION_LOST :
					throw new FBServerConnectionLostException ();
				default:
                  // Any unlisted code falls back to a name built from the block tag and the index.
                  name = interMac.NIFB_BLOCK_INDEX(tag, i);
					break;
			}

         //Get Size
         short paramSize;
         // From here the method fails hard: unknown names throw FBNotFoundException and unlisted
         // codes throw FBUnknownException.
         cmdRet = (ErrorCode)nifb.nifGetObjectSize(ud,name,out paramSize);
         switch(cmdRet)
         {
				case ErrorCode.E_NOT_FOUND:
					throw new FBNotFoundException();
            case ErrorCode.E_OBSOLETE_DESC:
               throw new FBObsoleteDescriptorException();
            case ErrorCode.E_OK:
               break;
            case ErrorCode.E_INVALID_DESCRIPTOR:
               throw new FBInvalidDescriptorException();
            case ErrorCode.E_SERVER_CONNECTION_LOST :
					throw new FBServerConnectionLostException ();
            default:
               throw new FBUnknownException();
         }

         //Get Type
         nifObjTypeList_t paramType;
         cmdRet = (ErrorCode)nifb.nifGetObjectType(ud,name,out paramType);
         switch(cmdRet)
         {
				case ErrorCode.E_NOT_FOUND:
					throw new FBNotFoundException();
            case ErrorCode.E_OK:
               break;
            case ErrorCode.E_INVALID_DESCRIPTOR:
               throw new FBInvalidDescriptorException();
            case ErrorCode.E_SERVER_CONNECTION_LOST :
					throw new FBServerConnectionLostException ();
            default:
               throw new FBUnknownException();
         }

         Parameter param = Parameter.CreateInstance(paramType, this);
         if (param == null)
         {
            throw new FBNotFoundException();
         }
         param.name = name.TrimEnd();
         param.size = paramSize;
         param.parent = this;
         param.index = i;
         param.SetElementName();
         // Read runs before the cache check, so each call returns a freshly read new instance even
         // when the name is already cached.
         param.Read();

         // Check in cache if we already have that parameter
         bool bFound = false;
         // The cache keeps only the first instance stored for a name. Later instances are returned
         // but not cached.
         foreach(Parameter p in paramCache)
         {
            if (p.Name == param.Name)
            {
               bFound = true;
               break;
            }
         }
         if (!bFound)
            paramCache.Add (param);

         return param;
      }

      internal override void CloseChildren()
      {
         // Only the parameter list is emptied here; paramCache is left as is.
         parameters.Clear();
      }
   }
}
