namespace NationalInstruments.FieldBus.ParameterHandler
{
	/// <summary>
	/// A domain object (a block of memory such as a program or a data set); it holds no
	/// elements and is loaded through Vfd.DownloadDomain.
	/// </summary>
	public class DomainParameter : Parameter
	{
		/// <summary>
		/// Only this assembly can construct one; its type is always ODT_DOMAIN.
		/// </summary>
		internal DomainParameter()
		{
			type = ParameterType.ODT_DOMAIN;
		}
	}
}
