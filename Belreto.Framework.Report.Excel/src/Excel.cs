namespace Belreto.Framework.Report.Excel
{
	/// <summary>
	/// Definisce il metodo utilizzato per aggiungere nuove celle in un intervallo di celle.
	/// </summary>
	public enum CellInsertionMode
	{
		/// <summary>
		/// Sovrascrive le celle esistenti con nuove celle. Se gli argomenti relativi a riga e colonna  specificano una area rettangolare, questa viene riempita con celle nuove.
		/// </summary>
		OverwriteCells = 0,
		/// <summary>
		/// Le celle specificate dall'area di intervallo vengono rimosse e circostanti celle vengono spostate per riempire l'area. Se gli argomenti di riga e colonna specificano una area rettangolare, questa viene eliminata e le aree circostanti sono spostate per riempire l'area.
		/// </summary>
		InsertDeleteCells = 1,
		/// <summary>
		/// Inserisce nell'area di intervallo nuove righe intere. Gli argomenti relativi a riga e colonna non vengono presi in considerazione.
		/// </summary>
		InsertEntireRows = 2,

	}


	/// <summary>
	/// Definisce se Microsoft Excel cerca i nomi in prima riga o colonna o in entrambe le colonne.
	/// </summary>
	public enum XlApplyNamesOrder
	{
		/// <summary>
		/// Microsoft Excel cerca tutti i nomi nelle prime colonne della selezione
		/// </summary>
		xlColumnThenRow = 2,
		/// <summary>
		/// Microsoft Excel cerca i nomi nelle prime righe della selezione
		/// </summary>
		xlRowThenColumn = 1,

	}
	/// <summary>
	/// Specifica se i caratteri nelle celle verranno visualizzate in stile o no arabo
	/// </summary>
	public enum XlArabicModes
	{
		/// <summary>
		/// Queste modalità non Arabo tipo
		/// </summary>
		xlArabicNone = 0,
		/// <summary>
		/// Questi modi sono dichiarato tipo
		/// </summary>
		xlArabicStrictAlefHamza = 1,
		/// <summary>
		/// Queste modalità non sono consentiti forme finali di lettere tipo
		/// </summary>
		xlArabicStrictFinalYaa = 2,
		/// <summary>
		/// Questi modi non sono consentiti sia modulo finale del lettere tipo e il ویeh و / Alefhamza alef situazioni
		/// </summary>
		xlArabicBothStrict = 3,

	}
	/// <summary>
	/// Questa enumerazione rappresenta le costanti che definiscono la disposizione delle finestre aperte dall'applicazione Microsoft Excel.
	/// </summary>
	public enum XlArrangeStyle
	{
		/// <summary>
		/// Sovrappone le finestre a cascata.
		/// </summary>
		xlArrangeStyleCascade = 7,
		/// <summary>
		/// Organizza le finestre orizzontalmente lungo lo schermo.
		/// </summary>
		xlArrangeStyleHorizontal = -4128,
		/// <summary>
		/// Colloca le finestre una accanto all'altra. Se il documento è attivo più di una finestra, vengono disposte solo le finestre del documento attivo.
		/// </summary>
		xlArrangeStyleTiled = 1,
		/// <summary>
		/// Vengono organizzate le finestre verticalmente lungo lo schermo.
		/// </summary>
		xlArrangeStyleVertical = -4166,
	}


	/// <summary>
	/// Specifica la lunghezza della punta della freccia.
	/// </summary>
	public enum XlArrowHeadLength
	{
		/// <summary>
		/// Punta della freccia lunga
		/// </summary>
		xlArrowHeadLengthLong = 3,
		/// <summary>
		/// Punta della freccia di media lunghezza
		/// </summary>
		xlArrowHeadLengthMedium = -4138,
		/// <summary>
		/// Punta della freccia piccola
		/// </summary>
		xlArrowHeadLengthShort = 1,

	}
	/// <summary>
	/// Specifica lo stile della punta della freccia.
	/// </summary>
	public enum XlArrowHeadStyle
	{
		/// <summary>
		/// Punta della freccia chiusa
		/// </summary>
		xlArrowHeadStyleClosed = 3,
		/// <summary>
		/// Punta della freccia chiusa doppio
		/// </summary>
		xlArrowHeadStyleDoubleClosed = 5,
		/// <summary>
		/// Punta della freccia aperta doppio
		/// </summary>
		xlArrowHeadStyleDoubleOpen = 4,
		/// <summary>
		/// Nessuna punta della freccia
		/// </summary>
		xlArrowHeadStyleNone = -4142,
		/// <summary>
		/// Punta della freccia aperte
		/// </summary>
		xlArrowHeadStyleOpen = 2,

	}
	/// <summary>
	/// Specifica la larghezza della punta della freccia.
	/// </summary>
	public enum XlArrowHeadWidth
	{
		/// <summary>
		/// Punta della freccia di media lunghezza
		/// </summary>
		xlArrowHeadWidthMedium = -4138,
		/// <summary>
		/// Punta della freccia stretta
		/// </summary>
		xlArrowHeadWidthNarrow = 1,
		/// <summary>
		/// Punta della freccia Wide
		/// </summary>
		xlArrowHeadWidthWide = 3,

	}
	/// <summary>
	/// Consente di eseguire controlli logici per Microsoft Excel.
	/// </summary>
	public enum XlAutoFilterOperator
	{
		/// <summary>
		/// xlAnd and xlOr join two criteria; the values from 3 to 6 pick the top or bottom items or
		/// percent.
		/// </summary>
		xlAnd = 1,
		xlBottom10Items = 4,
		xlBottom10Percent = 6,
		xlOr = 2,
		xlTop10Items = 3,
		xlTop10Percent = 5,

	}
	/// <summary>
	/// Determina il punto in cui verrà effettuato l'incrocio su un asse specificato.
	/// </summary>
	public enum XlAxisCrosses
	{
		/// <summary>
		/// Microsoft Excel imposta automaticamente il punto di incrocio.
		/// </summary>
		xlAxisCrossesAutomatic = -4105,
		/// <summary>
		/// Il punto di incrocio personalizzato viene mantenuto nella proprietà <see cref="Axis.CrossesAt " />
		/// </summary>
		xlAxisCrossesCustom = -4114,
		/// <summary>
		/// L'incrocio avviene nella fine massima dell'asse.
		/// </summary>
		xlAxisCrossesMaximum = 2,
		/// <summary>
		/// L'incrocio avviene nell'inizio minimo dell'asse.
		/// </summary>
		xlAxisCrossesMinimum = 4,

	}

	/// <summary>
	/// Definisce la posizione dell'assey per ogni grafico.
	/// </summary>
	public enum XlAxisGroup
	{
		/// <summary>
		/// Assi primari
		/// </summary>
		xlPrimary = 1,
		/// <summary>
		/// Assi secondari
		/// </summary>
		xlSecondary = 2,

	}
	/// <summary>
	/// Definisce l'asse specificato di un grafico.
	/// </summary>
	public enum XlAxisType
	{
		/// <summary>
		/// Asse delle categorie
		/// </summary>
		xlCategory = 1,
		/// <summary>
		/// Asse della serie
		/// </summary>
		xlSeriesAxis = 3,
		/// <summary>
		/// Asse dei valori
		/// </summary>
		xlValue = 2,

	}
	/// <summary>
	/// Definisce lo stile dello sfondo del testo visualizzato in un grafico.
	/// </summary>
	public enum XlBackground
	{
		/// <summary>
		/// Stile dello sfondo automatico
		/// </summary>
		xlBackgroundAutomatic = -4105,
		/// <summary>
		/// Stile dello sfondo opaco
		/// </summary>
		xlBackgroundOpaque = 3,
		/// <summary>
		/// Stile dello sfondo tranparente
		/// </summary>
		xlBackgroundTransparent = 2,

	}
	/// <summary>
	/// Specifica la forma di una barra.
	/// </summary>
	public enum XlBarShape
	{
		/// <summary>
		/// Box shape
		/// </summary>
		xlBox = 0,
		/// <summary>
		/// Pyramid to point
		/// </summary>
		xlPyramidToPoint = 1,
		/// <summary>
		/// Piramide per max
		/// </summary>
		xlPyramidToMax = 2,
		/// <summary>
		/// Cilindro a forma
		/// </summary>
		xlCylinder = 3,
		/// <summary>
		/// Cono verso punto
		/// </summary>
		xlConeToPoint = 4,
		/// <summary>
		/// Cono al massimo
		/// </summary>
		xlConeToMax = 5,

	}
	/// <summary>
	/// Rappresenta le costanti che definiscono lo spessore di una linea di contorno del bordo di un oggetto.
	/// </summary>
	public enum XlBorderWeight
	{
		/// <summary>
		/// Sottile a capello.
		/// </summary>
		xlHairline = 1,
		/// <summary>
		/// Spessa media.
        /// </summary>
		xlMedium = -4138,
		/// <summary>
		/// Spessa.
		/// </summary>
		xlThick = 4,
		/// <summary>
		/// Sottile.
		/// </summary>
		xlThin = 2,

	}
	/// <summary>
	/// Definisce se il membro viene creato dal sistema OLAP o dall'utente.
	/// </summary>
	public enum XlCalculatedMemberType
	{
		/// <summary>
		/// Il membro è calcolato da parte del sistema OLAP
		/// </summary>
		xlCalculatedMember = 0,
		/// <summary>
		/// Il membro viene specificato dall'utente.
		/// </summary>
		xlCalculatedSet = 1,

	}
	/// <summary>
	/// Rappresenta le modalità di calcolo.
	/// </summary>
	public enum XlCalculation
	{
		/// <summary>
		/// Ricalcolo automatico delle formule.
		/// </summary>
		xlCalculationAutomatic = -4105,
		/// <summary>
		/// Ricalcolo manuale delle formule.
		/// </summary>
		xlCalculationManual = -4135,
		/// <summary>
		/// Microsoft Excel ricalcola tutte le formule, tranne le tabelle di dati.
		/// </summary>
		xlCalculationSemiautomatic = 2,

	}

	/// <summary>
	/// Rappresenta il tasto di annullamento relativo a Microsoft Excel.
	/// </summary>
	public enum XlCalculationInterruptKey
	{
		/// <summary>
		/// La pressione del tasto Esc non annulla il calcolo di Microsoft Excel. Questa impostazione non deve essere usata se viene impiegato il controllo ActiveX Calendario di Microsoft Office.
		/// </summary>
		xlNoKey = 0,
		/// <summary>
		/// La pressione del tasto Esc annulla il calcolo di Microsoft Excel.
		/// </summary>
		xlEscKey = 1,
		/// <summary>
		/// La pressione di un tasto qualsiasi annulla il calcolo di Microsoft Excel.
		/// </summary>
		xlAnyKey = 2,

	}

	/// <summary>
	/// Rappresenta lo stato corrente del motore di calcolo.
	/// </summary>
	public enum XlCalculationState
	{
		/// <summary>
		/// L'ultima operazione di calcolo è stata completata.
		/// </summary>
		xlDone = 0,
		/// <summary>
		/// Microsoft Excel sta eseguendo un operazione di calcolo.
		/// </summary>
		xlCalculating = 1,
		/// <summary>
		/// Microsoft Excel ha avviato ma terminato un operazione di calcolo con una funzione definita dall'utente.
		/// </summary>
		xlPending = 2,

	}

	/// <summary>
	/// Definisce l'unità di misura dell'asse delle categorie specificato per un grafico.
	/// </summary>
	public enum XlCategoryType
	{
		/// <summary>
		/// In base al tipo dei dati.
		/// </summary>
		xlCategoryScale = 2,
		/// <summary>
		/// Unità di misura dei giorni.
		/// </summary>
		xlTimeScale = 3,
		/// <summary>
		/// Unità di misura calcolata automaticamente.
		/// </summary>
		xlAutomaticScale = -4105,

	}
	/// <summary>
	/// Definisce il metodo utilizzato per aggiungere nuove celle in un intervallo di celle.
	/// </summary>
	public enum XlCellInsertionMode
	{
		/// <summary>
		/// Sovrascrive le celle esistenti con nuove celle.
		/// </summary>
		xlOverwriteCells = 0,
		/// <summary>
		/// Le celle specificate vengono rimosse e quelle circostanti vengono spostate per riempire l'area.
		/// </summary>
		xlInsertDeleteCells = 1,
		/// <summary>
		/// Inserisce nell'area di intervallo nuove righe intere.
		/// </summary>
		xlInsertEntireRows = 2,

	}
}
