namespace SOLRELIO.Feature
{
    /// <summary>
    /// FeatureChangedDelegate async call back
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param> 
    public delegate void FeatureChangedDelegate(object sender, FeatureChangedEventArgs args);
}
