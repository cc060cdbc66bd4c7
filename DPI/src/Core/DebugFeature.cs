/*
 * Forwards its constructor arguments to FeatureBase and reports every feature name as disabled.
 */
using System;
using SOLRELIO.Network;
using SOLRELIO.Feature;

namespace SOLRELIO.Core
{
    public class DebugFeature : FeatureBase
    {
        public DebugFeature(String value, IDevice device) : base(value, device)
        {
        }

        public override bool IsFeatureEnabled(String name)
        {
            // The name is never read, so null or empty names also give false.
            return false;
        }
    }
}
