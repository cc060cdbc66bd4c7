// Stand-in for an FDT frame application (the host that loads device DTMs): the container, event sink,
// dialog, topology and audit-trail services a DTM calls on its frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Jigfdt.Fdt100;

namespace FdtFrameStandIn
{
    /// <summary>
    /// An FDT frame holding DTM instances by system tag. It records what the DTMs report to it.
    /// </summary>
    public class FdtFrame : IFdtContainer, IDtmEvents, IFdtDialog, IFdtTopology, IDtmAuditTrailEvents, IFdtActiveX, IDtmSingleDeviceDataAccessEvents
    {
        private readonly object _Lock = new object();
        private readonly Dictionary<string, IDtm> _Dtms = new Dictionary<string, IDtm>();
        private readonly Dictionary<string, string> _Parents = new Dictionary<string, string>();
        private readonly HashSet<string> _LockedDataSets = new HashSet<string>();
        private readonly List<string> _Events = new List<string>();
        private readonly Dictionary<string, string> _Responses = new Dictionary<string, string>();
        private int _AuditDepth;

        public FdtFrame(string schemaPath)
        {
            SchemaPath = schemaPath;
        }

        /// <summary>Folder of the FDT XML schemas, with trailing separator.</summary>
        public string SchemaPath { get; private set; }

        /// <summary>Answer the frame's user gives to every dialog (the result message).</summary>
        public string DialogAnswer { get; set; }

        /// <summary>Saves the frame took for each system tag.</summary>
        public List<string> Saves { get; } = new List<string>();

        /// <summary>Dialog requests (FDT user message XML) the DTMs raised.</summary>
        public List<string> Dialogs { get; } = new List<string>();

        /// <summary>Audit trail entries written inside a transaction.</summary>
        public List<string> AuditTrail { get; } = new List<string>();

        /// <summary>Events as "Name:tag:argument" lines.</summary>
        public IList<string> Events
        {
            get { lock (_Lock) { return _Events.ToList(); } }
        }

        /// <summary>Adds a DTM to the topology under a system tag, with its parent's tag.</summary>
        public void AddDtm(string systemTag, IDtm dtm, string parentTag)
        {
            lock (_Lock)
            {
                _Dtms[systemTag] = dtm;
                _Parents[systemTag] = parentTag;
            }
        }

        /// <summary>Waits until an event with the given name arrived, or the time is out.</summary>
        public string WaitForEvent(string name, int timeoutMs)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            do
            {
                lock (_Lock)
                {
                    string found = _Events.FirstOrDefault(e => e.StartsWith(name + ":", StringComparison.Ordinal));
                    if (found != null)
                    {
                        return found;
                    }
                }
                System.Threading.Thread.Sleep(10);
            }
            while (DateTime.UtcNow < end);
            return null;
        }

        /// <summary>Last response XML a single-device data access request got.</summary>
        public string GetResponse(string invokeId)
        {
            lock (_Lock)
            {
                string response;
                return _Responses.TryGetValue(invokeId, out response) ? response : null;
            }
        }

        private bool Record(string name, string tag, string argument)
        {
            lock (_Lock)
            {
                _Events.Add(name + ":" + tag + ":" + argument);
            }
            return true;
        }

        #region IFdtContainer
        public bool SaveRequest(string systemTag)
        {
            lock (_Lock)
            {
                Saves.Add(systemTag);
            }
            return true;
        }

        /// <summary>One lock per data set; a second lock on a locked set is refused.</summary>
        public bool LockDataSet(string systemTag)
        {
            lock (_Lock)
            {
                return _LockedDataSets.Add(systemTag);
            }
        }

        public bool UnlockDataSet(string systemTag)
        {
            lock (_Lock)
            {
                return _LockedDataSets.Remove(systemTag);
            }
        }

        public string GetXmlSchemaPath()
        {
            return SchemaPath;
        }
        #endregion

        #region IDtmEvents
        public bool OnProgress(string systemTag, string title, short percentage, bool show)
        {
            return Record("OnProgress", systemTag, title + "," + percentage);
        }

        public bool OnPreparedToRelease(string systemTag)
        {
            return Record("OnPreparedToRelease", systemTag, string.Empty);
        }

        public bool OnApplicationClosed(string invokeId)
        {
            return Record("OnApplicationClosed", string.Empty, invokeId);
        }

        public bool OnOnlineStateChanged(string systemTag, bool online)
        {
            return Record("OnOnlineStateChanged", systemTag, online.ToString());
        }

        public bool OnFunctionChanged(string systemTag)
        {
            return Record("OnFunctionChanged", systemTag, string.Empty);
        }

        public bool OnParameterChanged(string systemTag, string parameter)
        {
            return Record("OnParameterChanged", systemTag, parameter);
        }

        public bool OnPreparedToReleaseCommunication(string systemTag)
        {
            return Record("OnPreparedToReleaseCommunication", systemTag, string.Empty);
        }

        public bool OnErrorMessage(string systemTag, string errorMessage)
        {
            return Record("OnErrorMessage", systemTag, errorMessage);
        }

        public bool OnDownloadFinished(string invokeId, bool success)
        {
            return Record("OnDownloadFinished", string.Empty, invokeId + "," + success);
        }

        public bool OnUploadFinished(string invokeId, bool success)
        {
            return Record("OnUploadFinished", string.Empty, invokeId + "," + success);
        }
        #endregion

        #region IFdtDialog
        /// <summary>
        /// Shows the user message and gives back the same document with the user's answer as its
        /// resultMessage attribute: DialogAnswer, else the message's default button.
        /// </summary>
        public string UserDialog(string systemTag, string userMessage)
        {
            lock (_Lock)
            {
                Dialogs.Add(userMessage);
            }
            XDocument document = XDocument.Parse(userMessage);
            XElement message = document.Descendants().FirstOrDefault(e => e.Name.LocalName == "FDTUserMessage") ?? document.Root;
            string answer = DialogAnswer;
            if (string.IsNullOrEmpty(answer))
            {
                XAttribute defaultButton = message.Attribute("messageDefault");
                answer = defaultButton != null ? defaultButton.Value : string.Empty;
            }
            message.SetAttributeValue("resultMessage", answer);
            return document.ToString(SaveOptions.DisableFormatting);
        }
        #endregion

        #region IFdtTopology
        /// <summary>Parent nodes as FDT topology XML: the DTM's direct parent in a DtmParentList.</summary>
        public string GetParentNodes(string systemTag)
        {
            XElement parents = new XElement("DtmParentList");
            lock (_Lock)
            {
                string parentTag;
                if (_Parents.TryGetValue(systemTag, out parentTag) && !string.IsNullOrEmpty(parentTag))
                {
                    parents.Add(new XElement("DtmParent", new XAttribute("systemTag", parentTag)));
                }
            }
            return new XElement("FDT", parents).ToString(SaveOptions.DisableFormatting);
        }

        public IDtm GetDtmForSystemTag(string systemTag)
        {
            lock (_Lock)
            {
                IDtm dtm;
                return _Dtms.TryGetValue(systemTag, out dtm) ? dtm : null;
            }
        }

        public bool ReleaseDtmForSystemTag(string systemTag)
        {
            lock (_Lock)
            {
                return _Dtms.ContainsKey(systemTag);
            }
        }
        #endregion

        #region IDtmAuditTrailEvents
        public bool OnStartTransaction(string systemTag)
        {
            _AuditDepth++;
            return Record("OnStartTransaction", systemTag, string.Empty);
        }

        public bool OnEndTransaction(string systemTag)
        {
            if (_AuditDepth <= 0)
            {
                return false;
            }
            _AuditDepth--;
            return Record("OnEndTransaction", systemTag, string.Empty);
        }

        /// <summary>Entries are taken only inside a transaction.</summary>
        public bool OnAuditTrailEvent(string systemTag, string logEntry)
        {
            if (_AuditDepth <= 0)
            {
                return false;
            }
            lock (_Lock)
            {
                AuditTrail.Add(logEntry);
            }
            return true;
        }
        #endregion

        #region IFdtActiveX
        public bool CloseActiveXControlRequest(string invokeId)
        {
            return Record("CloseActiveXControlRequest", string.Empty, invokeId);
        }
        #endregion

        #region IDtmSingleDeviceDataAccessEvents
        public void OnItemListResponse(string invokeId, string response)
        {
            StoreResponse("OnItemListResponse", invokeId, response);
        }

        public void OnReadResponse(string invokeId, string response)
        {
            StoreResponse("OnReadResponse", invokeId, response);
        }

        public void OnWriteResponse(string invokeId, string response)
        {
            StoreResponse("OnWriteResponse", invokeId, response);
        }

        private void StoreResponse(string name, string invokeId, string response)
        {
            lock (_Lock)
            {
                _Responses[invokeId] = response;
            }
            Record(name, string.Empty, invokeId);
        }
        #endregion
    }
}
