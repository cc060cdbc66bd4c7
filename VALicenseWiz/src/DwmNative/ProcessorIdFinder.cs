/*
 * Turns each distinct, non-empty processor ID reported by WMI into a ProcessorID identifier. The
 * store is cleared first, so repeated Collect calls do not pile up entries.
 */
using SOLRELIO;
using SOLRELIO.Application;
using IOEx;

using ZenvoRix.InstallKey.Common;
using ZenvoRix.InstallKey.ClientSide;

using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Principal;

namespace DwmNative
{
    class ProcessorIdFinder : IdentifierFinderBase
    {
        string wqlQuery = "SELECT ProcessorId FROM Win32_Processor WHERE ProcessorId IS NOT NULL";
        public ProcessorIdFinder()
        {
        }
        public override void Collect()
        {
            // A failed query yields an empty list, so the store ends up empty rather than keeping
            // stale values.
            List<String> values = QueryWmiValues(wqlQuery);
            GetIdentifierStore().Clear();
            foreach (string processorId in values)
            {
                InstallIdentifier installIdentifier = new InstallIdentifier("ProcessorID", processorId);
                GetIdentifierStore().Add(installIdentifier);
            }
        } 
    }
}
