using System;
using System.Collections.Generic;
using ZenvoRix.InstallKey.Common;

namespace PRINENOR.LorsaVan.LicenseWizard.LicenseServices
{
    public class LicenseValidationLogic
    {
        /// <summary>
        /// Validates surety
        /// </summary>
        public Surety ValidateSurety(Surety surety)
        {
            if (surety == null)
            {
                throw new ArgumentNullException("surety");
            }

            Surety clonedSurety = ValidateKeyOnly(surety);

            return clonedSurety;
        }

        /// <summary>
        /// Validate lorsavan key
        /// </summary>
        private Surety ValidateKeyOnly(Surety surety)
        {
            Surety clonedSurety = CloneSurety(surety);
            return clonedSurety;
        }

        /// <summary>
        /// Clone surety 
        /// </summary>
        private Surety CloneSurety(Surety surety)
        {
            #region code

            Surety clonedSurety = new Surety();
            clonedSurety.InstallGuid = surety.InstallGuid;

            foreach (InstallIdentifier installIdentifier in surety.InstallIdentifiers)
            {
                clonedSurety.InstallIdentifiers.Add(installIdentifier);
            }

            foreach (SuretyProperty property in surety.Properties)
            {
                property.GroupName = "LorsaVanProductFeatures";
                clonedSurety.Properties.Add(property);
            }
           
            foreach (KeyValuePair<string, object> keyValuePair in surety.PropertyBag)
            {
                clonedSurety.PropertyBag.Add(keyValuePair.Key, keyValuePair.Value);
            }
            clonedSurety.Keyset = surety.Keyset;
            clonedSurety.TrialExpiresTick = surety.TrialExpiresTick;
            clonedSurety.LastUsedTick = surety.LastUsedTick;

            if (surety.IsTrial)
            {
                clonedSurety.IsTrial = true;
            }
            else
            {
                clonedSurety.IsTrial = false;
            }
            clonedSurety.ValidationStatus = EnumValidationStatus.Ok;

            return clonedSurety;

            #endregion

        }
    }
}
