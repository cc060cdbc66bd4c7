/*
 * Static converters that turn domain actuator data into mediator DTOs, and raw objects back again.
 * The main path is ParseStructureInfo, which walks blocks, then tabs, then objects. It builds a
 * DTO tree with parent back-links and also fills flat Tabs and Objects lists on the root. The enum
 * mappers (ParseDisplayFormat, ParseParamType, ParseActuatorModel, ParseActuatorChannelType) throw
 * on values they cannot map. Because ParseStructureInfo calls them for every object, one bad entry
 * aborts the whole conversion. Each list overload converts elements one at a time through its
 * single-item overload, keeping input order; the class holds no state and needs no call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Object;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.StringTable;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Structure;
using Belreto.Lantavo.SEHAManager.Domain.Extensions;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Domain.Security;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum;
using StructureInfo = Belreto.Lantavo.SEHAManager.Domain.Actuator.StructureInfo;
using DisplayFormat = Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum.DisplayFormat;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess
{
public class MediatorDomainParser
	{
		/// <summary>
		/// Maps a domain display-format name to the DTO enum. Null or empty input throws
		/// ArgumentNullException. Any name starting with "LIST" maps to LIST, so "LIST_3" gives
		/// LIST. Other names must match a member exactly, or Enum.Parse throws ArgumentException.
		/// </summary>
		public static DisplayFormat ParseDisplayFormat(string domainDisplayFormat)
		{
			if (string.IsNullOrEmpty(domainDisplayFormat))
			{
				throw new ArgumentNullException("domainDisplayFormat");
			}
			// The prefix test comes before Enum.Parse because suffixed LIST names would not match
			// a member name and would throw.
			if (domainDisplayFormat.StartsWith("LIST"))
			{
				return DisplayFormat.LIST;
			}
			return (DisplayFormat)System.Enum.Parse(typeof(DisplayFormat), domainDisplayFormat);
		}

		public static ParamType ParseParamType(AdsBlockParamType domainParamType)
		{
	// Unknown is kept as Unknown rather than rejected; any member not listed falls through to the
	// exception below.
	switch (domainParamType)
	{
	case AdsBlockParamType.Unknown:
		return ParamType.Unknown;
	case AdsBlockParamType.PARAM:
		return ParamType.PARAM;
	case AdsBlockParamType.CMD:
		return ParamType.CMD;
	case AdsBlockParamType.TABLE:
		return ParamType.TABLE;
	case AdsBlockParamType.DISPLAY:
		return ParamType.DISPLAY;
	case AdsBlockParamType.GRAPH:
		return ParamType.GRAPH;
	case AdsBlockParamType.PUSHBUTTON:
		return ParamType.PUSHBUTTON;
	case AdsBlockParamType.SELECTOR:
		return ParamType.SELECTOR;
	case AdsBlockParamType.SCMD:
		return ParamType.SCMD;
	}
	throw new ArgumentException("Can't parse ParamType");
		}

		/// <summary>
		/// Converts the full structure tree, skipping hidden blocks together with their tabs and
		/// objects. Hidden tabs and hidden objects are kept, with their Hidden flag copied. Each
		/// tab and object is added both to its parent DTO and to the flat result.Tabs or
		/// result.Objects list, in traversal order. ParseActuatorModel runs first, so an
		/// unsupported model throws before any block is read.
		/// </summary>
		public static StructureInfoDTO ParseStructureInfo(StructureInfo info)
		{
			var result = new StructureInfoDTO();
			result.Blocks = new List<BlockInfoDTO>();
			result.Objects = new List<ObjectInfoDTO>();
			result.Tabs = new List<TabInfoDTO>();
			result.FlagCanWrite = info.FlagCanWrite;
			result.ActuatorID = MediatorDomainParser.ParseActuatorModel(info.ActuatorID);
			info.Blocks.ForEach(delegate(BlockInfo block)
			{
				// Returning from the delegate skips only this block, and the ForEach moves on to
				// the next one.
				if (block.Hidden)
				{
					return;
				}
				var blockInfoDTO = new BlockInfoDTO();
				blockInfoDTO.Name = block.Name;
				blockInfoDTO.StructureInfoDTO = result;
				result.Blocks.Add(blockInfoDTO);
				// This value is always false here, because hidden blocks have already returned
				// above.
				blockInfoDTO.Hidden = block.Hidden;
				blockInfoDTO.FlagCanWrite = block.FlagCanWrite;
				block.Tabs.ForEach(delegate(TabInfo tab)
				{
					var tabInfoDTO = new TabInfoDTO();
					tabInfoDTO.Name = tab.Name;
					tabInfoDTO.BlockInfo = blockInfoDTO;
					blockInfoDTO.Tabs.Add(tabInfoDTO);
					result.Tabs.Add(tabInfoDTO);
					tabInfoDTO.Hidden = tab.Hidden;
					tabInfoDTO.FlagCanWrite = tab.FlagCanWrite;
					tab.Objects.ForEach(delegate(ObjectInfo obj)
					{
						var objectInfoDTO = new ObjectInfoDTO();
						objectInfoDTO.ID = obj.ID;
						objectInfoDTO.Name = obj.Name;
						objectInfoDTO.Helper = obj.Help;
						objectInfoDTO.BlockParent = blockInfoDTO;
						objectInfoDTO.TabParent = tabInfoDTO;
						objectInfoDTO.ShortName = obj.ShortName;
						objectInfoDTO.DataType = obj.DataType;
						objectInfoDTO.DefaultString = obj.DefaultString;
						// Throws for names ParseDisplayFormat cannot map, which ends the whole
						// structure conversion.
						objectInfoDTO.DisplayFormat = ParseDisplayFormat(obj.DisplayFormat);
						objectInfoDTO.Flags = obj.Flags;
						objectInfoDTO.MaxString = obj.MaxString;
						objectInfoDTO.MinString = obj.MinString;
						objectInfoDTO.UnitMeasure = obj.UnitMeasure;
						objectInfoDTO.UserProfile = obj.UserPermissionLevel;
						objectInfoDTO.FlagCanRead = obj.FlagCanRead;
						objectInfoDTO.FlagCanWrite = obj.FlagCanWrite;
						objectInfoDTO.PossibleValues = new List<ObjectPossibleValueInfoDTO>();
						obj.PossibleValues.ToList().ForEach(delegate(ObjectPossibleValueInfo possibleValue)
						{
							objectInfoDTO.PossibleValues.Add(new ObjectPossibleValueInfoDTO
							{
								Code = possibleValue.Code,
								Description = possibleValue.Description
							});
						});
						// For BIT_STRING objects, the string bounds and string default copied
						// above are overwritten with "*". The numeric Min, Max and Default below
						// are still copied unchanged.
						if (obj.DataType == "BIT_STRING")
						{
							objectInfoDTO.MinString = "*";
							objectInfoDTO.MaxString = "*";
							objectInfoDTO.DefaultString = "*";
						}
						objectInfoDTO.Min = obj.Min;
						objectInfoDTO.Max = obj.Max;
						objectInfoDTO.Default = obj.Default;
						objectInfoDTO.Value = obj.InitialValue;
						objectInfoDTO.Length = obj.Length;
						objectInfoDTO.ReadOnly = obj.ReadOnly;
						objectInfoDTO.WriteOnly = obj.WriteOnly;
						objectInfoDTO.IsCommand = obj.IsCommand;
						objectInfoDTO.IsPCommand = obj.IsPCommand;
						// Throws ArgumentException for ParamType members not listed in
						// ParseParamType.
						objectInfoDTO.ParamType = ParseParamType(obj.ParamType);
						objectInfoDTO.Hidden = obj.Hidden;
						objectInfoDTO.IsStandardCyclicalWritingSupported = obj.IsStandardCyclicalWritingSupported;
						objectInfoDTO.IsStandardCyclicalReadingSupported = obj.IsStandardCyclicalReadingSupported;
						tabInfoDTO.Objects.Add(objectInfoDTO);
						result.Objects.Add(objectInfoDTO);
					});
				});
			});
			return result;
		}

		/// <summary>
		/// Accepts only the domain model whose underlying value is zero and maps it to SEHA. Every
		/// other value throws ArgumentException.
		/// </summary>
		public static ActuatorModel ParseActuatorModel(Domain.Actuator.Models.ActuatorModel domainActuatorModel)
		{
	if (domainActuatorModel != 0)
	{
		throw new ArgumentException("Actuator model not supported!");
	}
	return ActuatorModel.SEHA;
		}

		/// <summary>
		/// Maps the three listed channel types one-to-one. Any other domain value throws
		/// ArgumentException.
		/// </summary>
		public static ChannelType ParseActuatorChannelType(Domain.Communication.ChannelType domainChannelType)
		{
	switch (domainChannelType)
	{
	case Domain.Communication.ChannelType.SerialPort232:
		return ChannelType.SerialPort232;
	case Domain.Communication.ChannelType.Bluetooth:
		return ChannelType.Bluetooth;
	case Domain.Communication.ChannelType.SerialPort485:
		return ChannelType.SerialPort485;
	}
	throw new ArgumentException("Actuator ChannelType not supported!");
		}

		/// <summary>
		/// Converts each entry in input order. The argument goes straight to ToList, so a null list
		/// throws rather than giving an empty result.
		/// </summary>
		public static IList<ObjectExceptionToLogDTO> ParseExceptionToLogList(IList<ObjectExceptionToLog> exceptionToLogList)
		{
			var result = new List<ObjectExceptionToLogDTO>();
			exceptionToLogList.ToList().ForEach(delegate(ObjectExceptionToLog e)
			{
				result.Add(ParseExceptionToLog(e));
			});
			return result;
		}

		public static ObjectExceptionToLogDTO ParseExceptionToLog(ObjectExceptionToLog exceptionToLog)
		{
			return new ObjectExceptionToLogDTO(exceptionToLog.ObjectID, exceptionToLog.ObjectDescription, exceptionToLog.ObjectEvent);
		}

		/// <summary>
		/// Column headers and curve-container headers are rebuilt into new lists, item by item.
		/// StringData, TableData and ObjectID are assigned as they are.
		/// </summary>
		public static GraphObjectDTO ParseGraphObject(GraphObject graphObject)
		{
			var result = new GraphObjectDTO();
			result.ColumnHeader = new List<string>();
			result.GraphCurvesContainerHeaders = new List<GraphCurvesContainerHeaderDTO>();
			graphObject.ColumnHeader.ForEach(delegate(string s)
			{
				result.ColumnHeader.Add(s);
			});
			graphObject.GraphCurvesContainerHeaders.ForEach(delegate(GraphCurvesContainerHeader curve)
			{
				var graphCurvesContainerHeaderDTO = new GraphCurvesContainerHeaderDTO();
				graphCurvesContainerHeaderDTO.ID = curve.ID;
				graphCurvesContainerHeaderDTO.Items = new List<GraphCurvesContainerHeaderItemDTO>();
				// Each Key/Value pair of the header becomes its own item DTO, in enumeration
				// order.
				foreach (var current in curve.Items)
				{
					var graphCurvesContainerHeaderItemDTO = new GraphCurvesContainerHeaderItemDTO();
					graphCurvesContainerHeaderItemDTO.Key = current.Key;
					graphCurvesContainerHeaderItemDTO.Value = current.Value;
					graphCurvesContainerHeaderDTO.Items.Add(graphCurvesContainerHeaderItemDTO);
				}
				result.GraphCurvesContainerHeaders.Add(graphCurvesContainerHeaderDTO);
			});
			result.StringData = graphObject.StringData;
			result.TableData = graphObject.TableData;
			result.ObjectID = graphObject.ObjectID;
			return result;
		}

		/// <summary>
		/// Copies StringData and TableData directly, and converts each curve through
		/// ParseGraphCurve in order.
		/// </summary>
		public static GraphCurvesContainerDataDTO ParseGraphCurvesContainer(GraphCurvesContainerData container)
		{
			var result = new GraphCurvesContainerDataDTO();
			result.Curves = new List<GraphCurveDTO>();
			result.StringData = container.StringData;
			result.TableData = container.TableData;
			container.Curves.ToList().ForEach(delegate(GraphCurve c)
			{
				result.Curves.Add(ParseGraphCurve(c));
			});
			return result;
		}

		/// <summary>
		/// Copies axis labels, limits and units, then rebuilds XSeries and YSeries entry by entry,
		/// so null entries stay null at the same positions. Points are converted one by one through
		/// ParseGraphCurvePoint.
		/// </summary>
		public static GraphCurveDTO ParseGraphCurve(GraphCurve curve)
		{
			var result = new GraphCurveDTO();
			result.X_Label = curve.X_Label;
			result.X_Max = curve.X_Max;
			result.X_Min = curve.X_Min;
			result.X_UM = curve.X_UM;
			result.Y_Label = curve.Y_Label;
			result.Y_Max = curve.Y_Max;
			result.Y_Min = curve.Y_Min;
			result.Y_UM = curve.Y_UM;
			result.XSeries = new List<double?>();
			result.YSeries = new List<double?>();
			curve.XSeries.ToList().ForEach(delegate(double? x)
			{
				result.XSeries.Add(x);
			});
			curve.YSeries.ToList().ForEach(delegate(double? y)
			{
				result.YSeries.Add(y);
			});
			result.Points = new List<GraphCurvePointDTO>();
			curve.Points.ToList().ForEach(delegate(GraphCurvePoint p)
			{
				result.Points.Add(ParseGraphCurvePoint(p));
			});
			return result;
		}

		public static GraphCurvePointDTO ParseGraphCurvePoint(GraphCurvePoint point)
		{
			return new GraphCurvePointDTO
			{
				Id = point.Id,
				X = point.X,
				Y = point.Y
			};
		}

		public static StringTableObjectDTO ParseStringTableObjectDTO(StringTableObject stringTable)
		{
			return new StringTableObjectDTO
			{
				ObjectID = stringTable.ObjectID,
				TableData = stringTable.TableData
			};
		}

		/// <summary>
		/// Domain-to-DTO direction: the main Bytes and every AdditionalBytes value pass through
		/// CloneBytesArray before being stored, and each key is reused as it is.
		/// </summary>
		public static RawObjectDTO ParseRawObjectDTO(RawObject rawObject)
		{
			var rawObjectDTO = new RawObjectDTO();
			rawObjectDTO.ID = rawObject.ID;
			rawObjectDTO.Bytes = rawObject.Bytes.CloneBytesArray();
			foreach (var current in rawObject.AdditionalBytes)
			{
				rawObjectDTO.AdditionalBytes.Add(current.Key, current.Value.CloneBytesArray());
			}
			return rawObjectDTO;
		}

		public static IList<RawObjectDTO> ParseRawObjectDTO(IList<RawObject> rawObjects)
		{
			IList<RawObjectDTO> result = new List<RawObjectDTO>();
			rawObjects.ToList().ForEach(delegate(RawObject ro)
			{
				result.Add(ParseRawObjectDTO(ro));
			});
			return result;
		}

		/// <summary>
		/// DTO-to-domain direction: the object is built by RawObject.Create with the ID and the
		/// CloneBytesArray result. Additional byte arrays are then attached one key at a time
		/// through AddAdditionalBytes.
		/// </summary>
		public static RawObject ParseRawObject(RawObjectDTO dto)
		{
			var rawObject = RawObject.Create(dto.ID, dto.Bytes.CloneBytesArray());
			foreach (var current in dto.AdditionalBytes)
			{
				rawObject.AddAdditionalBytes(current.Key, current.Value.CloneBytesArray());
			}
			return rawObject;
		}

		public static IList<RawObject> ParseRawObject(IList<RawObjectDTO> dtoList)
		{
			IList<RawObject> result = new List<RawObject>();
			dtoList.ToList().ForEach(delegate(RawObjectDTO dto)
			{
				result.Add(ParseRawObject(dto));
			});
			return result;
		}

		public static IList<ObjectLightInfoDTO> ParseObjectLightInfo(IList<ObjectLightInfo> objectLightInfoList)
		{
			IList<ObjectLightInfoDTO> result = new List<ObjectLightInfoDTO>();
			objectLightInfoList.ToList().ForEach(delegate(ObjectLightInfo objectLightInfo)
			{
				result.Add(ParseObjectLightInfo(objectLightInfo));
			});
			return result;
		}

		public static ObjectLightInfoDTO ParseObjectLightInfo(ObjectLightInfo objectLightInfo)
		{
			return new ObjectLightInfoDTO
			{
				ID = objectLightInfo.ID,
				Description = objectLightInfo.Description
			};
		}

		public static IList<UserInfoDTO> ParseUserInfo(IList<IUserInfo> userInfoList)
		{
			IList<UserInfoDTO> result = new List<UserInfoDTO>();
			userInfoList.ToList().ForEach(delegate(IUserInfo userInfo)
			{
				result.Add(ParseUserInfo(userInfo));
			});
			return result;
		}

		/// <summary>
		/// UserName is taken from UserId. IsSpecialRW is true only when the runtime type is
		/// SpecialUserRWInfo or derives from it, independent of IsSpecial.
		/// </summary>
		public static UserInfoDTO ParseUserInfo(IUserInfo userInfo)
		{
			return new UserInfoDTO
			{
				UserName = userInfo.UserId,
				IsSpecial = userInfo.IsSpecial,
				IsSpecialRW = (userInfo is SpecialUserRWInfo),
				Index = userInfo.Index
			};
		}

		/// <summary>
		/// The DTO Code takes the domain Value, and the description is copied unchanged.
		/// </summary>
		public static ControlModeInfoDTO ParseControlModeInfo(ControlModeInfo controlModeInfo)
		{
			return new ControlModeInfoDTO
			{
				Code = controlModeInfo.Value,
				Description = controlModeInfo.Description
			};
		}

		/// <summary>
		/// A null list yields an empty list instead of throwing, unlike the other list converters
		/// here, which call ToList on their argument.
		/// </summary>
		public static IList<ControlModeInfoDTO> ParseControlModeInfoList(IList<ControlModeInfo> controlModeInfo)
		{
			IList<ControlModeInfoDTO> result = new List<ControlModeInfoDTO>();
			if (controlModeInfo == null)
			{
				return result;
			}
			foreach (var current in controlModeInfo)
			{
				result.Add(ParseControlModeInfo(current));
			}
			return result;
		}
	}
}
