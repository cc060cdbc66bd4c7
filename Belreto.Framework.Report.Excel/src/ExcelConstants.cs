namespace Belreto.Framework.Report.Excel
{
	/// <summary>
	/// Costanti di allineamento di Microsoft Excel (HorizontalAlignment e VerticalAlignment di un intervallo).
	/// </summary>
	public enum Constants
	{
		/// <summary>
		/// Each member is sent to the spreadsheet as its integer through late binding, so the
		/// numbers must stay exactly as defined there; renumbering changes what the call means.
		/// </summary>
		xlBottom = -4107,
		xlCenter = -4108,
		xlDistributed = -4117,
		xlJustify = -4130,
		xlLeft = -4131,
		xlRight = -4152,
		xlTop = -4160,
		xlFill = 5,
	}

	/// <summary>
	/// Definisce la funzione utilizzata per calcolare i subtotali.
	/// </summary>
	public enum XlConsolidationFunction
	{
		/// <summary>
		/// Negative and positive values are both valid codes here; keep each number as listed.
		/// </summary>
		xlAverage = -4106,
		xlCount = -4112,
		xlCountNums = -4113,
		xlMax = -4136,
		xlMin = -4139,
		xlProduct = -4149,
		xlStDev = -4155,
		xlStDevP = -4156,
		xlSum = -4157,
		xlVar = -4164,
		xlVarP = -4165,
		xlUnknown = 1000,
	}

	/// <summary>
	/// Definisce il bordo di un intervallo.
	/// </summary>
	public enum XlBordersIndex
	{
		xlDiagonalDown = 5,
		xlDiagonalUp = 6,
		xlEdgeLeft = 7,
		xlEdgeTop = 8,
		xlEdgeBottom = 9,
		xlEdgeRight = 10,
		xlInsideVertical = 11,
		xlInsideHorizontal = 12,
	}

	/// <summary>
	/// Definisce la direzione in cui spostare le celle quando se ne inseriscono di nuove.
	/// </summary>
	public enum XlInsertShiftDirection
	{
		xlShiftDown = -4121,
		xlShiftToRight = -4161,
	}

	/// <summary>
	/// Definisce lo stile della linea di un bordo.
	/// </summary>
	public enum XlLineStyle
	{
		xlContinuous = 1,
		xlDashDot = 4,
		xlDashDotDot = 5,
		xlSlantDashDot = 13,
		xlDash = -4115,
		xlDot = -4118,
		xlDouble = -4119,
		xlLineStyleNone = -4142,
	}

	/// <summary>
	/// Definisce l'orientamento della pagina in stampa.
	/// </summary>
	public enum XlPageOrientation
	{
		/// <summary>
		/// PageSetup.Orientation parses the number it reads back into this enum, so a code not
		/// listed here comes back as an unnamed value.
		/// </summary>
		xlPortrait = 1,
		xlLandscape = 2,
	}

	/// <summary>
	/// Definisce la visibilità di un foglio di lavoro.
	/// </summary>
	public enum XlSheetVisibility
	{
		xlSheetVisible = -1,
		xlSheetHidden = 0,
		xlSheetVeryHidden = 2,
	}

	/// <summary>
	/// Definisce se la riga dei subtotali sta sopra o sotto i dati.
	/// </summary>
	public enum XlSummaryRow
	{
		xlSummaryAbove = 0,
		xlSummaryBelow = 1,
	}

	/// <summary>
	/// Definisce l'aggiornamento dei riferimenti esterni all'apertura di una cartella di lavoro.
	/// </summary>
	public enum XlUpdateLinks
	{
		xlUpdateLinksUserSetting = 1,
		xlUpdateLinksNever = 2,
		xlUpdateLinksAlways = 3,
	}
}
