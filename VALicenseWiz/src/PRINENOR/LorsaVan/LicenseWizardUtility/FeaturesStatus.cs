namespace PRINENOR.LorsaVan.LicenseWizardUtility
{
    /// <summary>
    /// One display row of the licence: a feature name and its status ("Yes", "No", a tag count).
    /// Two rows are equal when name and status are equal.
    /// </summary>
    public class FeaturesStatus
    {
        public string LorsaVanFeature { get; set; }

        public string Status { get; set; }

        public override bool Equals(object obj)
        {
            FeaturesStatus other = obj as FeaturesStatus;
            if (other == null)
                return false;
            // Static string.Equals compares ordinally and treats two nulls as equal.
            return string.Equals(LorsaVanFeature, other.LorsaVanFeature) && string.Equals(Status, other.Status);
        }

        public override int GetHashCode()
        {
            // Null fields hash like empty strings, so rows that are equal always give equal
            // hashes.
            return (LorsaVanFeature ?? string.Empty).GetHashCode() ^ (Status ?? string.Empty).GetHashCode();
        }
    }
}
