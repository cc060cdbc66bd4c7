using Jigfdt.Fdt100;

namespace SOLRELIO.DTM.COM
{
    /// <summary>
    /// COM face of a generic device DTM (FDT 1.2).
    /// </summary>
    public interface IGenericDeviceDTM
    {
    }

    /// <summary>
    /// COM face of a generic device DTM (FDT 1.2.1): the FDT 1.2.1 interfaces GenericDeviceDTM2 adds.
    /// </summary>
    public interface IGenericDeviceDTM2 : IGenericDeviceDTM, IDtm2, IDtmInformation2, IFdtCommunicationEvents2, IDtmSingleDeviceDataAccess, IDtmSingleInstanceDataAccess
    {
    }
}
