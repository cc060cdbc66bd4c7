using System;
using System.Collections.Generic;
using System.Linq;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Structure;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO;
using Actuator = Belreto.Lantavo.SEHAManager.Domain.Actuator.Actuator;

namespace Belreto.Lantavo.SEHAManager.Mediators
{
	/// <summary>
	/// Single instance that turns DTO requests into command, graph, log and control-mode calls on
	/// the current actuator. It also forwards the actuator's login and control-mode changes as DTO
	/// events.
	/// </summary>
	public class CommandMediator
	{
		/// <summary>
		/// Raised once for each StartSendPCommand whose command the actuator reports finished,
		/// carrying that report.
		/// </summary>
		public delegate void PCommandCompleted(CommandResult result);
		public event PCommandCompleted PCommandCompletedEvent;

		public delegate void Mediator_ActualControlModeChangedEventHandler(ControlModeInfoDTO e);
		public event Mediator_ActualControlModeChangedEventHandler Mediator_ActualControlModeChanged;

		public	delegate void Mediator_LoggedInEventHandler(ControlModeInfoDTO e);
		public  event Mediator_LoggedInEventHandler Mediator_LoggedInEvent;

		private static object syncRoot = new object();
        private static volatile CommandMediator instance;

        /// <summary>
        /// Double-checked locking: the volatile field makes the unlocked first read see a fully
        /// constructed instance, and the second check under the lock keeps two threads from both
        /// constructing.
        /// </summary>
        public static CommandMediator Create()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                        instance = new CommandMediator();
                }
            }

            return instance;
        }

        #region Constructors

        /// <summary>
        /// Private so Create is the only way in. Handlers are attached to each newly created
        /// actuator and detached just before it is disposed, so events follow whichever actuator is
        /// current.
        /// </summary>
        private CommandMediator()
        {

            StarterMediator.Instance().ActuatorCreatedEvent += delegate()
                {
                    StarterMediator.Instance().CurrentActuator.LoggedInEvent += CurrentActuator_LoggedInEvent;
                    // Reaches the actuator through Actuator.CurrentActuator while the line above
                    // uses StarterMediator; both are expected to refer to the same instance here.
                    Domain.Actuator.Actuator.CurrentActuator.ActualControlModeChanged += CurrentActuator_ActualControlModeChanged;
                };

			StarterMediator.Instance().BeforeActuatorDisposedEvent += delegate()
                {
                    StarterMediator.Instance().CurrentActuator.LoggedInEvent -= CurrentActuator_LoggedInEvent;
					Belreto.Lantavo.SEHAManager.Domain.Actuator.Actuator.CurrentActuator.ActualControlModeChanged -= CurrentActuator_ActualControlModeChanged;
                };
        }

        #endregion

		#region Command


		/// <summary>
		/// Never throws: any exception, including an invalid cast when the ID is not a
		/// StandardActuatorObject, becomes a Failed result carrying the exception message.
		/// </summary>
		public CommandResult SendCommand(ObjectInfoDTO objectInfo)
		{
			var ret = new CommandResult();
			try
			{
				// A missing current actuator also ends up as a Failed result through the catch
				// below.
				var obj = (StandardActuatorObject)Actuator.CurrentActuator.GetObject(objectInfo.ID);
				obj.Value = objectInfo.Value;
				Actuator.CurrentActuator.SendCommand(obj);

                ret.ResultState = CommandResult.CommandResultState.Ok;
			}
			catch (Exception	ex)
			{
                ret.ResultState = CommandResult.CommandResultState.Failed;
                ret.Message = ex.Message;
			}

            return ret;

		}

		/// <summary>
		/// Subscribes before sending so a completion raised during SendPCommand is not missed. On
		/// any failure the handler is removed and the exception rethrown, so callers see the error
		/// directly and no PCommandCompletedEvent follows.
		/// </summary>
		public void StartSendPCommand(ObjectInfoDTO objectInfo)
        {
			Actuator.CurrentActuator.PCommandFinishedEvent += CurrentActuator_PCommandFinishedEvent;
			try
			{
				var obj = (StandardActuatorObject)Actuator.CurrentActuator.GetObject(objectInfo.ID);
				obj.Value = objectInfo.Value;
				Actuator.CurrentActuator.SendPCommand(obj);
			}
			catch
			{
				Actuator.CurrentActuator.PCommandFinishedEvent -= CurrentActuator_PCommandFinishedEvent;
				throw;
			}
		}

		/// <summary>
		/// Removes itself first so each StartSendPCommand yields at most one
		/// PCommandCompletedEvent. AdditionalInfo carries the boxed int id reported by the
		/// actuator.
		/// </summary>
		void CurrentActuator_PCommandFinishedEvent(int id, bool success, string actuatorMessage)
		{
			Actuator.CurrentActuator.PCommandFinishedEvent -= CurrentActuator_PCommandFinishedEvent;
			var result = new CommandResult();
			result.ResultState = success ? CommandResult.CommandResultState.Ok : CommandResult.CommandResultState.Failed;
			result.Message = actuatorMessage;
			result.AdditionalInfo = id;
			RaisePCommandCompletedEvent(result);
		}

		#endregion	 

		#region Graph

		/// <summary>
		/// True when the current actuator reports at least one graph object ID.
		/// </summary>
		public bool HasGraph
		{
			// Reads the actuator with no null check, so a current actuator must exist. The same
			// holds for every graph and log method here.
			get { return StarterMediator.Instance().CurrentActuator.GraphObjectIDs.Count != 0; }
		}

		public IList<ObjectLightInfoDTO> CalculateGraphIdObjectList()
		{
			// ToList takes a copy of the actuator's infos at call time, and that copy is what gets
			// parsed.
			return MediatorDomainParser.ParseObjectLightInfo	(StarterMediator.Instance().CurrentActuator.GraphObjectInfos.ToList());
		}

		

		/// <summary>
		/// The graph object ID is a short here, while the other graph methods take an int.
		/// </summary>
		public IList<ObjectLightInfoDTO> CalculateCurveIndexList(short idGraphObject)
		{
			return MediatorDomainParser.ParseObjectLightInfo(StarterMediator.Instance().CurrentActuator.CalculateCurveIndexList(idGraphObject));
		}

		public GraphObjectDTO CalculateGraphHeader(int objectID)
		{
			return 	MediatorDomainParser.ParseGraphObject(StarterMediator.Instance().CurrentActuator.CalculateGraphHeader(objectID));
		}

		public GraphCurvesContainerDataDTO ReadGraphCurveDetail(int objectID, int curveIndex)
		{
			return MediatorDomainParser.ParseGraphCurvesContainer(StarterMediator.Instance().CurrentActuator.ReadCurvesContainerData(objectID, curveIndex));
		}

		public StringTableObjectDTO CalculateStringTableObject(int objectID)
		{
			return MediatorDomainParser.ParseStringTableObjectDTO(StarterMediator.Instance().CurrentActuator.CalculateStringTableObject(objectID));
		}

		#endregion

		#region Log

		/// <summary>
		/// True when the current actuator reports at least one logger object ID.
		/// </summary>
		public bool HasLog
		{
			get { return StarterMediator.Instance().CurrentActuator.LoggerObjectIDs.Count != 0; }
		}

		public IList<ObjectLightInfoDTO> CalculateLogIdObjectList()
		{
			return MediatorDomainParser.ParseObjectLightInfo(StarterMediator.Instance().CurrentActuator.LoggerObjectInfos.ToList());
		}

		#endregion

		/// <summary>
		/// With no subscriber the result is dropped.
		/// </summary>
		private void RaisePCommandCompletedEvent(CommandResult result)
		{
			if (PCommandCompletedEvent != null)
				PCommandCompletedEvent(result);
		}
		#region Modifica modalità CT raise events
		/// <summary>
		/// Converted to a DTO before the subscriber check, unlike the login path below.
		/// </summary>
		private void CurrentActuator_ActualControlModeChanged(ControlModeInfo e)
		{
			RaiseCurrentActuator_ActualControlModeChanged(MediatorDomainParser.ParseControlModeInfo(e));
		}

		private void RaiseCurrentActuator_ActualControlModeChanged(ControlModeInfoDTO e)
		{
			if (Mediator_ActualControlModeChanged != null)
				Mediator_ActualControlModeChanged(e);
		}

		/// <summary>
		/// Passes the domain object through; conversion to a DTO happens only when a subscriber is
		/// present.
		/// </summary>
		private void CurrentActuator_LoggedInEvent(ControlModeInfo e)
		{
			RaiseCurrentActuator_LoggedInEvent(e);
		}

		private void RaiseCurrentActuator_LoggedInEvent(ControlModeInfo e)
		{
			if (Mediator_LoggedInEvent != null)
				Mediator_LoggedInEvent(MediatorDomainParser.ParseControlModeInfo(e));
		}

		public IList<ControlModeInfoDTO> GetControlModeList()
		{
		 	// Same rule as the graph methods: a current actuator must exist.
		 	return MediatorDomainParser.ParseControlModeInfoList(Domain.Actuator.Actuator.CurrentActuator.GetControlModes.ToList());
		}

		/// <summary>
		/// Builds a fresh ControlModeInfo from the DTO's code and description rather than looking
		/// one up in the actuator's list.
		/// </summary>
		public void SetActualControlMode(ControlModeInfoDTO controlModeInfoDTO)
		{
			var controlModeInfo = ControlModeInfo.Create(controlModeInfoDTO.Code,controlModeInfoDTO.Description);
			Domain.Actuator.Actuator.CurrentActuator.ChangeActualControlMode(controlModeInfo);
		}

		#endregion


		public void RefreshTreeviewStructure()
		{
			Domain.Actuator.Actuator.CurrentActuator.RefreshNonVisibleBlocks();
		}
	}
}
