/*
 * Provides localized message text from XML documents embedded in this assembly. Assigning a new
 * LanguageID calls LoadLanguage, which reads the matching embedded resource into XmlMessages.
 * GetString then finds an item by the numeric value of a Message member and fills in its %n
 * placeholders. A real language must be assigned before GetString is called, because XmlMessages
 * stays null until the first load.
 */
using System;
using System.Reflection;
using System.Xml;
using System.IO;

namespace Belreto.Lantavo.SEHAManager.Domain.Language
{
	public static class LanguageManager
	{
		/// <summary>
		/// Nothing is the default value of the languageID field. GetLangIdentifier has no code for
		/// it and throws, so only English and Italian can actually be loaded.
		/// </summary>
		public enum Language
		{
			Nothing,
			English,
			Italian
		}

		/// <summary>
		/// The integer value of each member is the id looked up in the XML resource. Unknown is 0
		/// and each later member counts up by one, so PSTCurveReference is 28 and
		/// NoBtInterfaceFound is 108, which matches the trailing comments. Inserting or reordering
		/// members shifts every later id and pairs codes with the wrong text.
		/// </summary>
		public enum Message
		{
			Unknown	= 0,
			MinGreaterMax,
            LLOLengthMistaken,
			ValueOutsideRange,
			DateNotValid,
			DateNotValidYear2000,
			ErrMaskGroup,
			StringLenghtMistaken,
			AlreadyInserted,
			NotInList,
			ErrorReadingObject,
			ErrorWritingObject,
			BufferNotCorrect,
			ErrorClosing,
			NotOpened,
			PortNotFound,
			ErrorOpening,
			AlreadyOpened,
			ErrorReceiving,
			ErrorSending,
			TimeNotValid,
            LLOLengthGreater128,
            ChannelTimeNotValid,
            FromToFieldRangeError,
            TypeNotSupported,
            FieldNotExist,
            FieldMinMaxError,
            GenericError,
            PSTCurveReference,                           //28
            PSTCurve,                                    //29
            PSTCurveList,                                //30
            ConnectingToAct,                             //31
            DisconnectingFromAct,                        //32
            ConnectedToAct,                              //33
            DisconnctedFromAct,                          //34
            NotConnectedToAct,                           //35
            ReadingObject,                               //36
            WritingObject,                               //37
            EFSCurveReference,                           //38
            EFSCurve,                                    //39
            EFSCurveList,                                //40
            TorqueCurveReferenceClosing,                 //41
            TorqueCurveReferenceOpening,                 //42
            TorqueCurveClosing,                          //43
            TorqueCurveOpening,                          //44
            TorqueCurveList,                             //45
            ObjIsNotACommand,                            //46
            EFSReportNotSupported,                       //47
            mAReportNotSupported,                        //48
            BusReportNotSupported,                       //49
            CardReportObjsNotValid,                      //50
            ValueNotFoundInEnumeration,                  //51
            ActuatorNotMatch,                            //52
            LoadingInternalList,                         //53
            PicStatusNotSupported,                       //54
            RelayNotPresent,                             //55
            ProV1rActive,                                //56
            ProV1rNotActive,                             //57
            ProV1rDAEmpty,                               //58
            ProV1rDABeingRead,                           //59
            ProV1rDATrasferred,                          //60
            ProV1rNoModuleSelected,                      //61
            ProV1rOneOutTwoIn,                           //62
            ProV1rFourOutEigthIn,                        //63
            CommandNotSupported,                         //64
            CommandSetOperationLogNotSupported,          //65
            CommandSetTorqueCurveReferenceCL,            //66
            CommandSetTorqueCurveReferenceOP,            //67
            CommandPSTBaselineNotSupported,              //68
            CommandPSTNormalNotSupported,                //69
            CommandSetPSTCurveReferenceNotSupported,     //70
            CommandSetEFSCurveReferenceNotSupported,     //71
            CommandSetTorqueProfileNotSupported,         //72
            ValueRangeFail,                              //73
            CommandResetAlarmsWarningsNotSupported,      //74
            ObjectNotPresentInInternalObjectList,        //75
            ObjNotSupported,                             //76
            ObjPermissionNotGranted,                     //77
            CommandWinkNotSupported,                     //78
            AlreadyConnectedAt115200,                    //79
            AlreadyConnectedAt9600,                      //80
            BTOnly115200,                                //81
            CommandChangeSpeedNotSupported,              //82
            CommandSetSelLocalNotSupported,              //83
            CommandSetSelClearNotSupported,              //84
            CommandSetSelOffNotSupported,                //85
            CommandAdjustOPLimit,                        //86
            CommandAdjustCLLimit,                        //87
            DownloadingFileByteOf,                       //88
            UploadingFileByteOf,                         //89 
            F02ObjectNotSupported,                       //90
            F02BTModuleNameLengthError,                  //91
            CommandPositionRequestNotAvaiable,           //92
            ParsingADSFile,                              //93
            LoadingObjectList,                           //94
            LoadingEnums,                                //95
            LoadingObjNames,                             //96
            LoadingComplexObjectList,                    //97
            ErrorDuringComplexObjectInitialization,      //98
            ErrorVisibleStringTypeSupportOnlyStringFormat, //99
            ErrorParsingAdsUnformattedDate,              //100
            ReadingDefinitionFileFromActuator,           //101
            CannotExtabilishConnectionReadingObj,        //102
            Timeout,                                     //103
            InvalidResponseOrInvalidCRCAfterReading,     //104
            InvalidResponseAfterWriting,                 //105
            ErrorParsingAdsUnformattedTime,              //106
            CurveName,                                   //107
            NoBtInterfaceFound,                          //108
		}
		#region Properties
		/// <summary>
		/// Starts as Language.Nothing, so no resource is loaded until a supported language is
		/// assigned.
		/// </summary>
		private static Language languageID;

		public static LanguageManager.Language LanguageID
		{
			get
			{
				return languageID;
			}
			set
			{
				// Assigning the current value does nothing, so a repeated assignment does not
				// reload the resource. Assigning Nothing at startup is also a no-op.
				if (value != languageID)
				{
					languageID = value;
					LoadLanguage(languageID);
				}
			}
		}

		/// <summary>
		/// Holds the whole message document for the current language. Each load replaces it rather
		/// than merging into it.
		/// </summary>
		static XmlDocument XmlMessages { get; set; }
		static XmlDocument XmlObjectsNames { get; set; }
		#endregion
		#region Constructors
		static LanguageManager()
		{
			
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Get localized message
		/// %0...%9 sobstituisce il parametro corrispondente
		/// </summary>
		public static string GetString(Message idMessage, params string[] param)
		{
			// The XPath query uses the numeric id. For example, Message.Timeout (103) selects
			// /TB_Message/LIST/ITEM[@id='103']. If no item has that id, SelectSingleNode returns
			// null and reading InnerText throws a NullReferenceException.
			string _value = XmlMessages.SelectSingleNode("/TB_Message/LIST/ITEM[@id='" + ((int)idMessage).ToString() + "']").InnerText;

			// Placeholders are replaced in index order. For example, the text "Value %0 outside
			// %1" with the arguments "5" and "0-3" becomes "Value 5 outside 0-3". Placeholders
			// with no matching argument stay in the text, and extra arguments are ignored.
			for (int j = 0; j < param.Length; j++)
			{
				_value = _value.Replace("%" + j.ToString(), param[j]);
			}

			return _value;
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Embedded resource names are case-sensitive, so the name built here must match the
		/// embedded file exactly. GetLangIdentifier runs first, so an unsupported language throws
		/// ApplicationException before the document is touched.
		/// </summary>
		private static void LoadLanguage(Language lang)
		{
			Assembly asm = Assembly.GetExecutingAssembly();
			// The resource name is built from the language code, e.g. English gives
			// "Belreto.Lantavo.SEHAManager.Domain.Language.Messagesen.xml". The XML file must be
			// embedded in this assembly under exactly that name.
			string resName = "Belreto.Lantavo.SEHAManager.Domain.Language.Messages" + GetLangIdentifier(lang) + ".xml";

			XmlMessages = new XmlDocument();
			// GetManifestResourceStream returns null when no resource has that name, and the
			// StreamReader constructor then throws ArgumentNullException. A missing file for a
			// supported language therefore fails here.
			XmlReader reader = XmlReader.Create(new StreamReader(asm.GetManifestResourceStream(resName)));
			XmlMessages.Load(reader);
			reader.Close();
			
		}

		/// <summary>
		/// Maps a language to the two-letter code used in resource names: English gives "en" and
		/// Italian gives "it". This method is public, and any other value, including Nothing,
		/// throws ApplicationException.
		/// </summary>
		public static string GetLangIdentifier(Language lang)
		{
			switch (lang)
			{
				case Language.English:
					return "en";
				case Language.Italian:
					return "it";
				default:
					throw new ApplicationException("Language not supported by Domain");
			}
		}

		#endregion
	}
}
