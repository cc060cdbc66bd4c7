/*
 * Hosts the separate LorsaVan executable for a DTM. Init resolves a network service from a
 * container, makes sure the Windows service is running, subscribes to its notifications and copies
 * timeout preferences onto the device DTM. Unless the device is reported busy or unavailable, it
 * then starts LorsaVan.exe. Commands arriving from the network service go to the DeviceDTMBase
 * registered under the query's reference. When the process exits, the instance disposes itself,
 * ends the audit sequence and asks the frame to save before signalling that the application
 * closed. The exit handler depends on the DTM, invoke id and device base that Init stores.
 */
using SOLRELIO.DTM;
using SOLRELIO.Network;
using SOLRELIO.WCFClient;
using System;
using System.Collections.Generic;

namespace PRINENOR.DTM
{
	public class DTMApplication : IDisposable
	{
		/// <summary>
		/// Set from the DTM in Init and replaced by OnDTMExecuteCommandNotification whenever a
		/// query names a registered module, so the exit handler uses whichever module handled the
		/// last command.
		/// </summary>
		private DeviceDTMBase _DeviceDTMBase;
		private INetworkService _NetworkService;
		private Jigfdt.Fdt100.IDtm _Dtm;
		private SOLRELIO.Core.SOLRELIOContainer _UnityContainer;
		public System.Diagnostics.Process LorsaVanProcess { get; set; }
		/// <summary>
		/// Handed back to the frame in OnApplicationClosed so the close can be matched to the call
		/// that launched LorsaVan.
		/// </summary>
		string _InvokeId = string.Empty;
		public DTMApplication()
		{
		}

		public void Init(Jigfdt.Fdt100.IDtm dtm, SOLRELIO.DTM.DeviceDTM deviceDTM, string invokeId, string userName)
		{
			_Dtm = dtm;
			_InvokeId = invokeId;
			// The container is built once and reused on later Init calls; Dispose clears it, so
			// the next Init builds a new one.
			if (_UnityContainer == null)
			{
				_UnityContainer = new SOLRELIO.Core.SOLRELIOContainer();

				_UnityContainer.RegisterInstanceWithLifetimeManager<SOLRELIO.UI.IDPIContainer>(_UnityContainer);
				_UnityContainer.RegisterTypeWithLifetimeManager(typeof(INetworkService), typeof(WcfNetworkService));
			}
			_NetworkService = _UnityContainer.Resolve<INetworkService>();
			// The Windows service is started before ReConnect so the client has a running service
			// to connect to.
			StartService();
			if (_NetworkService != null)
			{
				_NetworkService.ReConnect();
				_NetworkService.RegisterCallback("DTM", false);
				_NetworkService.OnClientActiveNotification += new ClientActiveDelegate(OnClientActiveNotification);
				_NetworkService.OnDTMExecuteCommandNotification += OnDTMExecuteCommandNotification;
			}

			SOLRELIO.Common.CurrentApplicationType.ISDTM = true;
			// The handlers are attached before this check, so they stay subscribed until Dispose
			// even when Init stops here.
			if (dtm == null || !(dtm is DTMLorsaVan) || ((DTMLorsaVan)dtm).DtmBase == null)
			{
				SOLRELIO.DTM.Log.Error("DTM pointer is Null");
				return;
			}

			_DeviceDTMBase = ((DTMLorsaVan)dtm).DtmBase;
			if (_NetworkService.PreferenceSettingModel != null)
			{
				SOLRELIO.Data.Preference preference = _NetworkService.PreferenceSettingModel.GetPreferenceSetting();
				// The timeouts are copied only when both the HART and the Fieldbus settings are
				// present; otherwise the device base keeps its current values.
				if(preference != null && preference.CommunicationSetting != null && preference.CommunicationSetting.HartDTMSetting != null && preference.CommunicationSetting.FFDTMSetting != null)
				{
					_DeviceDTMBase.HartCommunicationTimeout = preference.CommunicationSetting.HartDTMSetting.CommunicationTimeout;
					_DeviceDTMBase.FFCommunicationTimeout = preference.CommunicationSetting.FFDTMSetting.CommunicationTimeout;
				}
			}
			if (GenericDeviceDTM.NavigationData != null && GenericDeviceDTM.NavigationData.ComDTMCollection != null)
			{
				// Clears the selection on every device of every communication DTM so that only
				// deviceDTM ends up selected.
				foreach (ComDTM comDtm in GenericDeviceDTM.NavigationData.ComDTMCollection)
				{
					if (comDtm != null && comDtm.DeviceDTMCollection != null)
					{
						comDtm.DeviceDTMCollection.ForEach(D => D.IsSelected = false);
					}
				}
			}

			if (deviceDTM != null)
			{
				deviceDTM.IsSelected = true;
			}

			// There are three outcomes. True means the device is busy with another device, so a
			// dialog is shown. False is logged and Init stops. Null gives false from
			// GetValueOrDefault, is not equal to false, and so falls through to the launch.
			bool? deviceAvailable = _NetworkService.IsDeviceAvailable(userName, null);
			if (deviceAvailable.GetValueOrDefault())
			{
				_DeviceDTMBase.ShowUserDialog(SOLRELIO.Common.MessageType.messageInformation.ToString(), "LorsaVan", "LorsaVan is currently busy with another device. Cancel the current operation in LorsaVan or wait for it to complete, close the tag, then try again.", SOLRELIO.Common.MessageButtons.buttonsOk.ToString(), SOLRELIO.Common.MessageDefault.buttonOk.ToString());
				return;
			}
			else if (deviceAvailable == false)
			{
				SOLRELIO.DTM.Log.Debug("DTM Device not available and LorsaVan application opened.");
				return;
			}
			if (deviceDTM != null)
			{
                deviceDTM.IsLaunched = true;
			}
			LorsaVanProcess = new System.Diagnostics.Process()
			{
				StartInfo = new System.Diagnostics.ProcessStartInfo
				{
					FileName = SOLRELIO.Application.App.GetAbsoultePath(@"\LorsaVan.exe"),
					Arguments = "ISDTM"
				}
			};
			// The check is case-insensitive, and the argument is appended with no separator. A
			// path containing "MM" therefore gives "ISDTMISFDT".
			if(_DeviceDTMBase.FrameSchemaPath != null && _DeviceDTMBase.FrameSchemaPath.ToLower().Contains("mm"))
			{
				LorsaVanProcess.StartInfo.Arguments = LorsaVanProcess.StartInfo.Arguments + "ISFDT";
			}
			// Without EnableRaisingEvents the Process class does not raise Exited, and the cleanup
			// below would never run.
			LorsaVanProcess.EnableRaisingEvents = true;
			LorsaVanProcess.Exited += OnLorsaVanProcessExited;
			LorsaVanProcess.Start();
		}

		private void OnLorsaVanProcessExited(object sender, EventArgs e)
		{
			// Dispose does not clear _Dtm or _DeviceDTMBase, so both are still available below.
			Dispose();
			if (_Dtm != null && _DeviceDTMBase != null)
			{
				ILorsaVanDTM dtm = _Dtm as ILorsaVanDTM;
				if (dtm == null)
				{
					return;
				}
				dtm.EndAuditSequence();
				Jigfdt.Fdt100.IFdtContainer frameContainer = dtm.GetFrameContainer();
				if (frameContainer == null)
				{
					return;
				}

				// When the frame declines the save request, OnApplicationClosed is not sent.
				if (!frameContainer.SaveRequest(_DeviceDTMBase.SystemTag))
				{
					return;
				}
				try
				{
					Jigfdt.Fdt100.IDtmEvents iDtmEvents = frameContainer as Jigfdt.Fdt100.IDtmEvents;
					if (iDtmEvents == null)
					{
						return;
					}
					iDtmEvents.OnApplicationClosed(_InvokeId);

				}
				catch (Exception exception)
				{
					SOLRELIO.DTM.Log.ErrorException("Exception occured DTM Application closed", exception);
				}
			}
		}

		private IAsyncResult OnDTMExecuteCommandNotification(ChannelQuery query)
		{
			IAsyncResult asyncResult = null;
			// If no module is registered under the reference, the previously held device base runs
			// the command; with neither, the result is null.
			DeviceDTMBase communicationModule = SOLRELIO.Common.ObjectRegistry.GetInstance().GetComponent(query.DTMCommunicaitonReference, typeof(DeviceDTMBase)) as DeviceDTMBase;
			if (communicationModule != null)
			{
				_DeviceDTMBase = communicationModule;
			}
			if (_DeviceDTMBase != null)
			{
				asyncResult = _DeviceDTMBase.ExecuteCommand(query);
			}
			return asyncResult;
		}

		private void StartService()
		{
			try
			{
                var ctl = new System.ServiceProcess.ServiceController("LorsaVanService");
                ctl.Refresh();
				// Reading Status throws InvalidOperationException when the service cannot be found
				// or queried, and the first catch logs it. WaitForStatus waits at most 2000 ms,
				// and the timeout exception it throws is caught by the general handler.
				if (ctl != null && ctl.Status != System.ServiceProcess.ServiceControllerStatus.Running)
				{
					var timeout = TimeSpan.FromMilliseconds(2000);
					ctl.Start();
                   
					ctl.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, timeout);
				}
			}
			catch (System.InvalidOperationException ex)
			{
				SOLRELIO.DTM.Log.ErrorException("InvalidOperationException occured while starting service ", ex);
			}
			catch (Exception ex)
			{
				SOLRELIO.DTM.Log.ErrorException("Exception occured while starting service ", ex);
			}
		}
		
		private bool OnClientActiveNotification(string notifyEvent = "")
		{
			// Always reports the client as active.
			return true;
		}

		public void Dispose()
		{
			// Resources are released only while a network service is held. The field is nulled
			// below, so a second call does nothing. A new delegate instance still removes the
			// earlier one, because delegates compare equal by target and method.
			if(_NetworkService != null)
			{
				_NetworkService.OnClientActiveNotification -= new ClientActiveDelegate(OnClientActiveNotification);
				_NetworkService.OnDTMExecuteCommandNotification -= OnDTMExecuteCommandNotification;
				// Disconnects under the current Windows account name, not the userName passed to
				// Init.
				_NetworkService.DisconnectClient(Environment.UserName);
				if (LorsaVanProcess != null)
				{
					LorsaVanProcess.Exited -= OnLorsaVanProcessExited;
					LorsaVanProcess.Dispose();
					LorsaVanProcess = null;
				}
				_NetworkService = null;
				if(_UnityContainer != null)
				{
					_UnityContainer.Dispose();
					_UnityContainer = null;
				}
			}			
		}
	}
}
