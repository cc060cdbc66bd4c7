/*
 * Declares a serializable wave progress bar definition that adds nothing to WaveControlDefinition.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class WaveProgressBarDefinition : WaveControlDefinition
    {
        public WaveProgressBarDefinition()
        {
        }
      
    }
}
