/*
 * Defines enums for actuator kind, actuator model, connection type and dataset type, and opens the
 * partial SQLDatabase class derived from DPIBase.
 */
using SOLRELIO.Core;

namespace PRINENOR.Database
{
	#region Enums
	public enum ActuatorTypeEnum
	{
		/// <summary>
		/// The Description attribute supplies display text containing a space, separate from the
		/// member name.
		/// </summary>
		[System.ComponentModel.Description("Quarter Turn")]
		QuarterTurn,
		[System.ComponentModel.Description("Multi Turn")]
		MultiTurn,
		[System.ComponentModel.Description("Multi Port")]
		MultiPort
	}
	public enum ActuatorModelType
	{
		/// <summary>
		/// Member values are implicit from 0 and differ from the Description strings. For example,
		/// TEC2 is 1 while its description is 32769.
		/// </summary>
		[System.ComponentModel.Description(@"32768")]
		TEC2000,
		[System.ComponentModel.Description(@"32769")]
		TEC2,
		[System.ComponentModel.Description(@"32770")]
		Model500,
		[System.ComponentModel.Description(@"32771")]
		EHO,
		[System.ComponentModel.Description(@"300")]
		M2CP,
		[System.ComponentModel.Description(@"400")]
		HQDCM32,
		[System.ComponentModel.Description(@"500")]
		HQDCM33,
		[System.ComponentModel.Description(@"600")]
		MPA,
		[System.ComponentModel.Description(@"32778")]
		RTS,
		[System.ComponentModel.Description(@"36864")]
		XTE3000,
		[System.ComponentModel.Description(@"36865")]
		ICON3000,
		[System.ComponentModel.Description(@"36863")]
		ICON2000,
		[System.ComponentModel.Description(@"36868")]
		EFS,
		[System.ComponentModel.Description(@"36870")]
		F01,
		/// <summary>
		/// The explicit 100 restarts the numbering, so BIFFIEOL is 101.
		/// </summary>
		[System.ComponentModel.Description(@"10000")]
		AMSUNKNOWN = 100,
		[System.ComponentModel.Description(@"99999")]
		BIFFIEOL
	}

	public enum DatabaseConnectionType
	{
		SQLCeConnection,
		SQLServerConncetion
	}

	public enum DatasetType
	{
		StatusMonitor,
		DetailedSetUp,
		Factory,
		Profile,
		/// <summary>
		/// Values are implicit from 0, so None is 4 and default(DatasetType) is StatusMonitor.
		/// </summary>
		None,
		DiagnosticsTimestampMultiAxes,
		DiagnosticsPositionMultiAxes,
		DiagnosticsElapsedTimeMultipleAxes
	}
	#endregion

	public partial class SQLDatabase : DPIBase
	{
	}
}
