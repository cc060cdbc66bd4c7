/*
 * Presents one named channel of a device DTM through the FDT channel interface by forwarding each
 * request to the DTM given to Init, with the channel name as the key. Before each request, the
 * channel asks the DTM for its current state and goes on only in one of six states. Otherwise it
 * logs the failure and returns an empty string or false. Init has to run first, because every
 * method uses the stored DTM.
 */
using System;
using System.Xml;

using SOLRELIO.Configuration;
using Jigfdt.Fdt100;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// GenricFDTDTMChannel Supports IFdtChannel
    /// </summary>
    public class GenricFDTDTMChannel : IFdtChannel
    {
        /// <summary>
        /// Device DTM that serves every request from this channel; it is set only by Init.
        /// </summary>
        private IDeviceDtm _GenericDtm = null;
        private string _Name = string.Empty;
        private string _ChannelData = string.Empty;
        
        /// <summary>
        /// Initializes a new instance of the GenricFDTDTMChannel class
        /// </summary>
        public GenricFDTDTMChannel()
        {
        }

        /// <summary>
        /// Returns the DTM's channel data for this channel's name. It returns an empty string when
        /// the state check fails or when the DTM returns no data, and both cases are logged.
        /// </summary>
        public string GetChannelParameters(string parameterPath, string protocolId)
        {
            string channelData = string.Empty;

            var state = GetDtmStateMachine();            
            // Accepted states are Running, Configured, GoingOffline, Online, GoingOnline and
            // CommunicationSet. Any other state, including the Up fallback from
            // GetDtmStateMachine, rejects the call.
            if (state != DTMState.Running && state != DTMState.Configured && state != DTMState.GoingOffline && state != DTMState.Online && state != DTMState.GoingOnline && state != DTMState.CommunicationSet)
            {
                Log.Error(string.Format("GenricFDTDTMChannel::GetChannelParameters:: State machine failed, current state = {0}", state));
                return channelData;
            }

            channelData = _GenericDtm.GetChannelData(parameterPath, protocolId, _Name);

            if (string.IsNullOrEmpty(channelData))
            {
                Log.Error("GenricFDTDTMChannel::GetChannelParameters: GetChannelData failed");
            }
            else
            {
                Log.Debug("GenricFDTDTMChannel::GetChannelParameters: GetChannelData is Successfull");
            }

            return channelData;
        }

        public string GetChannelPath()
        {
            string returnString = string.Empty;
            if (_GenericDtm == null)
            {
                Log.Error("GenricFDTDTMChannel::GetChannelPath: Generic DTM is Null and returning Empty String");
                return returnString;                
            }
    
            var state = GetDtmStateMachine();
                           
            if (state != DTMState.Running && state != DTMState.Configured && state != DTMState.GoingOffline
                && state != DTMState.Online && state != DTMState.GoingOnline && state != DTMState.CommunicationSet)
            {
                Log.Error(string.Format("GenricFDTDTMChannel::GetChannelPath: State machine failed,Current state = {0},Returning Empty String", state));
                return returnString;
            }
            

            string systemTag = _GenericDtm.GetDTMData("SystemTag", "");           
            // Example: system tag "T1" and name "Ch2" give "T1/Ch2"; an empty tag gives "/Ch2".
            returnString = systemTag + "/" + _Name;            
         
            return returnString;
        }

        /// <summary>
        /// Returns false without contacting the DTM when the state is not accepted; otherwise
        /// returns SetChannelData's result unchanged.
        /// </summary>
        public bool SetChannelParameters(string parameterPath, string protocolId, string XmlDocument)
        {
            bool returnValue = false;

            var state = GetDtmStateMachine();
            
            if (state != DTMState.Running && state != DTMState.Configured && state != DTMState.GoingOffline && state != DTMState.Online && state != DTMState.GoingOnline && state != DTMState.CommunicationSet)
            {
                Log.Error(string.Format("GenricFDTDTMChannel::SetChannelParameters: State machine failed, Current state = {0}", state));
                return returnValue;
            }

            returnValue = _GenericDtm.SetChannelData(parameterPath, protocolId, _Name, XmlDocument);
            return returnValue;
        }

        /// <summary>
        /// Must be called before the other methods.
        /// </summary>
        public void Init(string name, IDeviceDtm genriceDtm)
        {          
            _GenericDtm = genriceDtm;
            _Name = name;  
        }

        private DTMState GetDtmStateMachine()
        {            
            DTMState state = DTMState.Up;

            // The state comes back as decimal text, such as "3", and is cast straight to DTMState.
            // Empty text leaves Up, while non-numeric text makes int.Parse throw to the caller.
            string dataStr =_GenericDtm.GetDTMData("DtmState", "");
                      
            if (string.IsNullOrEmpty(dataStr)) 
            {
                Log.Error("GenricFDTDTMChannel::GetDtmStateMachine: Call failed and returning Empty dtmState.");
                return state;
            }

            state = (DTMState)int.Parse(dataStr);
        
            return state;
        }
    }
}
