/*
 * Produces the document content for a device report and reads the printable items' values from the
 * device before returning. Initialize loads a template into a DocumentInstance, and Build sets its
 * header from a PrintDefinition. Build then calls GetPrintXml, which expands the definition into a
 * PrintGroup, collects items from its sub-groups and starts an asynchronous Read on each item that
 * has a device definition and passes its IncludeIf feature check. GetPrintXml then runs a nested
 * dispatcher frame, updating the progress bar as reads complete, until the last read ends the
 * frame. Dispose releases the parser, the group and the DTM reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.DTMDevice;
using System.Windows.Controls;
using System.Windows.Markup;
using C5;

namespace SOLRELIO.DTM
{
    public class PrintManager : SOLRELIO.Print.IDeviceReport, IDisposable
    {
        #region Protected Memebers

        protected DeviceDTMBase _Dtm = null;
        protected DocumentInstance _DocInstanceParser = null;
        protected SOLRELIO.Common.PrintDefinition _PrintDefn = null;
        /// <summary>
        /// Shared flag the completion handlers clear; ExitFrame copies it into a frame's Continue.
        /// </summary>
        protected bool _IsContinue = false;
        protected PrintGroup _PrintGroup = null;
        /// <summary>
        /// Frames for nested dispatcher loops; the matching handlers below end them by clearing
        /// Continue.
        /// </summary>
        protected DispatcherFrame _FeatureFrame = null;
        protected DispatcherFrame _FormatterFrame = null;
        /// <summary>
        /// Chosen in the constructor from DtmState, and used for variable definitions and IncludeIf
        /// feature checks while printing.
        /// </summary>
        protected IServerDevice _Device = null;

        #endregion

        public PrintManager(DeviceDTMBase dtm)
        {
            _Dtm = dtm;

            // The device is chosen by DtmState here, whereas Initialize chooses by
            // ConnectionStatus, so the two can refer to different device objects.
            _Device = _Dtm.DtmState == DTMState.Online ? _Dtm.OnlineDevice : _Dtm.OfflineDevice;
        }

        /// <summary>
        /// Returns true only when the DTM, the device for the current connection status and the
        /// DtmInfo are all present and the template at templatePath loads; each failure is logged
        /// and returns false before later steps run.
        /// </summary>
        public bool Initialize(string templatePath)
        {
            bool isLoaded = false;

            if (_Dtm == null)
            {
                Log.Error("PrintManager::Initialize: _Dtm pointer is Null");
                return isLoaded;
            }

            IServerDevice device = _Dtm.ConnectionStatus == CommunicationStatus.Connected ? _Dtm.OnlineDevice : _Dtm.OfflineDevice;

            if (device == null)
            {
                Log.Error("PrintManager::Initialize:Failed. Device pointer is Null");
                return isLoaded;
            }

            DtmInfo dtmTypedefinition = _Dtm.DtmInfo;

            if (dtmTypedefinition == null)
            {
                Log.Error("PrintManager::Initialize:Failed. DTMDeviceTypeDefinition pointer is Null");
                return isLoaded;
            }

            _DocInstanceParser = new DocumentInstance(device, dtmTypedefinition, _Dtm.FrameSchemaPath);

            isLoaded = _DocInstanceParser.LoadFromFile(templatePath);

            if (!isLoaded)
            {
                Log.Error(string.Format("PrintManager::Initialize: Failed to load Print Template file {0} from package", templatePath));
                return isLoaded;
            }

            return isLoaded;
        }

        /// <summary>
        /// The header is set and the document built as soon as a parser exists, even when group is
        /// null, so a null group still returns header-only content; a header failure is logged but
        /// does not stop the build. When group and _Dtm are present, the result is replaced by
        /// GetPrintXml, which also reads the item values.
        /// </summary>
        public virtual string Build(SOLRELIO.Common.PrintDefinition group)
        {
            string xamlContent = string.Empty;

            if (_DocInstanceParser != null)
            {
                bool setHeaderStatus = _DocInstanceParser.SetHeader(group);
                
                if (!setHeaderStatus)
                {
                    Log.Error("PrintManager::Build: Print document Header set failed.");
                }

                xamlContent = _DocInstanceParser.Build();
            }

            if (group == null)
            {
                Log.Error("PrintManager::Build: No group found in FDA Variable Section");
                return xamlContent;
            }

            _PrintDefn = group;

            if (_Dtm == null)
            {
                Log.Error("PrintManager::Build: No DataSource Available, _Dtm or Device is NULL");
                return xamlContent;
            }

            xamlContent = GetPrintXml();

            return xamlContent;
        }

        /// <summary>
        /// Collects the non-null items of each non-null sub-group of _PrintGroup, one level deep;
        /// the returned list is never null.
        /// </summary>
        protected virtual List<IPrintItem> GetPrintItem(PrintGroup printGroup)
        {
            List<IPrintItem> items = new List<IPrintItem>();

            foreach (PrintGroup group in _PrintGroup.SubGroups)
            {
                if (group != null)
                {
                    foreach (PrintItem item in group.PrintableItems)
                    {
                        if (item != null)
                        {
                            items.Add(item);
                        }
                    }
                }
            }

            return items;
        }

        protected virtual string GetPrintXml()
        {
            // The returned string is built here, before the reads start.
            string xml = _DocInstanceParser != null ? _DocInstanceParser.Build() : string.Empty;
            int totalNoOfItems = 0;
            int noOfitemRead = 0;

            if (_PrintDefn == null)
            {
                Log.Error("PrintManager::GetPrintXml: No items found to Print, _GroupDefn attribute is NULL");
                return xml;
            }

            _IsContinue = true;
            _FeatureFrame = new DispatcherFrame(true);

            if (_Device == null)
            {
                Log.Error("PrintManager::GetPrintXml:Failed to create the print report, _Device object is null");
                return xml;
            }

            _IsContinue = true;
            _FormatterFrame = new DispatcherFrame(true);

            _IsContinue = true;
            DispatcherFrame coreFrame = new DispatcherFrame(true);
            // GetPrintGroup turns the print definition into the group tree; a null result ends the
            // report with header-only content.
            _PrintGroup = new PrintGroup(_PrintDefn, _Dtm);
            _PrintGroup = _PrintGroup.GetPrintGroup();            

            if (_PrintGroup == null)
            {
                Log.Error("PrintManager::GetPrintXml:Failed to create the print report, Unable to get the print group from the print Definitions");
                return xml;
            }

            List<IPrintItem> printItems = GetPrintItem(_PrintGroup);
            
            if (printItems == null)
            {
                Log.Error(string.Format("PrintManager::GetPrintXml:Failed to create the print report, unable to get printItems for the PrintGroup {0} ", _PrintGroup.Name));
                return xml;
            }

            // totalNoOfItems starts at the item count and drops by one for each null item, item
            // without a device definition, or item whose IncludeIf feature set does not match, so
            // it ends as the number of reads started.
            totalNoOfItems = printItems.Count();

            if (totalNoOfItems == 0)     // if no printable items OR total number of visible items is 0 just return xml which contains only the HEADER INFO
            {
                return xml;
            }

            foreach (IPrintItem printItem in printItems)
            {
                if (printItem != null)
                {
                    VariableDefinition varDefn = _Device.GetVariableDefinition(printItem.Name);

                    if (varDefn == null)
                    {
                        totalNoOfItems--;
                        continue;
                    }
                    else if (!string.IsNullOrEmpty(varDefn.IncludeIf) && !_Device.IsFeatureSetMatch(varDefn.IncludeIf))
                    {
                        totalNoOfItems--;
                        continue;
                    }
                    else
                    {
                        // Progress is the count of completed reads over the current total,
                        // truncated to a whole percent: with a total of 4, the third completion
                        // gives 3/4 = 0.75 and shows 75.
                        printItem.Read((result) =>
                        {
                            float per = (float)((float)(++noOfitemRead) / (float)totalNoOfItems);
                            short percentage = (short)(per * 100);

                            DisplayStatusBar(percentage, string.Empty);

                            // The last completion closes the progress bar and clears both
                            // coreFrame.Continue and _IsContinue, which lets PushFrame below
                            // return.
                            if (noOfitemRead == totalNoOfItems)
                            {
                                if (_DocInstanceParser == null)
                                {
                                    Log.Error("PrintManager::GetPrintXml:Failed to create the print report, _DocInstanceParser is null");
                                    CloseStatusBar();
                                    coreFrame.Continue = false;
                                    _IsContinue = false;
                                    return;
                                }

                                CloseStatusBar();
                                coreFrame.Continue = false;
                                _IsContinue = false;
                            }
                        });
                    }
                }
                else
                {
                    totalNoOfItems--;
                }
            }

            // With every item skipped no read was started, so there is nothing to wait for.
            if (totalNoOfItems == 0)
            {
                return xml;
            }

            // ExitFrame is queued on the current dispatcher to copy _IsContinue into coreFrame;
            // PushFrame then runs a nested message loop on this thread, processing queued
            // dispatcher work, until coreFrame.Continue becomes false, and only then does the
            // method return.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(ExitFrame), coreFrame);
            Dispatcher.PushFrame(coreFrame);

            return xml;
        }
        /// <summary>
        /// Ends the formatter frame by clearing its Continue flag and the shared _IsContinue.
        /// </summary>
        void FormatterManager_OnAllFormattersReadComplete()
        {
            _FormatterFrame.Continue = false;
            _IsContinue = false;
        }

        /// <summary>
        /// Same pattern for the feature frame; _FeatureFrame must already exist, which GetPrintXml
        /// ensures.
        /// </summary>
        private void FeatureManager_OnAllFeaturesReadComplete()
        {
            _FeatureFrame.Continue = false;
            _IsContinue = false;
        }

        /// <summary>
        /// Dispatcher callback that sets the frame passed as f to keep running only while
        /// _IsContinue is true; if the reads finished earlier, this ends the frame on its first
        /// pass.
        /// </summary>
        protected object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = _IsContinue;
            return null;
        }

        protected void InitializeStatusBar()
        {
            if (_Dtm == null)
            {
                Log.Error("UploadDownloadManagerBase::InitializeStatusBar: Unable to dispay StatusBar. Dtm pointer is null.");
                return;
            }

            _Dtm.InitializeProgressBar();
        }

        /// <summary>
        /// Shows percentage with the given title through the DTM's progress bar; a null _Dtm is
        /// only logged.
        /// </summary>
        protected void DisplayStatusBar(short percentage, string title)
        {
            if (_Dtm == null)
            {
                Log.Error("UploadDownloadManagerBase::DisplayStatusBar: Unable to dispay StatusBar. Dtm pointer is null.");
                return;
            }

            _Dtm.DisplayProgressBar(percentage, title, true);
        }

        protected void CloseStatusBar()
        {
            if (_Dtm == null)
            {
                Log.Error("UploadDownloadManagerBase::CloseStatusBar: Unable to close StatusBar. Dtm pointer is null.");
                return;
            }

            _Dtm.CloseProgressBar();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases references and disposes the parser and print group when called from Dispose,
        /// then forces a full collection; with isDisposable false nothing is done.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _Dtm = null;
                _PrintDefn = null;

                if (_DocInstanceParser != null)
                {
                    _DocInstanceParser.Dispose();
                    _DocInstanceParser = null;
                }

                if (_PrintGroup != null)
                {
                    _PrintGroup.Dispose();
                    _PrintGroup = null;
                }

                GC.Collect();
                try
                {
                    GC.WaitForFullGCComplete();
                }
                catch (NotImplementedException)
                {
                    // Mono lacks it; GC.Collect has finished the collection already.
                }
            }
        }
        #endregion

    }
}
