/*
 * Holds one trend record from a fieldbus device: the device tag, block tag and parameter name that
 * identify it, a type, a sample type, a last-update time, status bytes and an untyped data object.
 * Code in the same assembly creates it and fills the internal fields, while outside callers only
 * read them through properties.
 */
using System;

namespace NationalInstruments.FieldBus
{
  public class Trend
	{
    internal string deviceTag = "";
    internal string blockTag = "";
    internal string parameterName = "";
    internal TrendType type;
    internal uint sampleType;
    internal FBTime lastUpdate = new FBTime();
    internal byte[] status;
    internal object data;
    public TrendType Type {
      get { return type;}
    }
    public string DeviceTag {
      get{return deviceTag;}
    }
    public string BlockTag {
      get{return blockTag;}
    }
    public string ParameterName {
      get{return parameterName;}
    }
    public uint SampleType {
      get{return sampleType;}
    }
    public FBTime LastUpdate {
      get{return lastUpdate;}
    }
    public byte[] Status{
      // Returns a copy, so callers cannot change the stored bytes; a null status makes this throw.
      get{return (byte[])status.Clone();}
    }
    public object Data {
       get{return data;}
    }

    public override string ToString(){
      System.Text.StringBuilder returnString = new System.Text.StringBuilder();
      returnString.Append("Trend Information");
      returnString.Append("\nType = ");           returnString.Append(type.ToString());
      returnString.Append("\nDevice Tag = ");      returnString.Append(deviceTag);
      returnString.Append("\nBlock Tag = ");       returnString.Append(blockTag);
      returnString.Append("\nParameter Name = ");  returnString.Append(parameterName);
      returnString.Append("\nSamplyType = ");      returnString.Append(sampleType);
      returnString.Append("\nLast Update = ");     returnString.Append(lastUpdate.ToString());
      returnString.Append("\nStatus");             
      // Each byte is followed by a comma, so bytes 1 and 2 print as "1,2,".
      foreach(byte b in status){
        returnString.Append(b.ToString()+",");
      }
      returnString.Append("\nData = ");
      // Appends the data object's own ToString text; a null data appends nothing.
      returnString.Append(data);

      return returnString.ToString();
    }

    /// <summary>
    /// Only this assembly can create a trend.
    /// </summary>
    internal Trend(){
    }
	}
}
