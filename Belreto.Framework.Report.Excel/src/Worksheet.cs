using System;

namespace Belreto.Framework.Report.Excel
{
	/// <summary>
	/// Rappresenta un foglio di lavoro all'interno di <see cref="Workbook" />.
	/// </summary>
	public class Worksheet : AbstractRangeContainer
	{
		/// <summary>
		/// Missing.Value tells late binding that an optional argument is left out, which is how
		/// Copy skips before or after.
		/// </summary>
		object missingValue = System.Reflection.Missing.Value;

		#region Constructors

		/// <summary>
		/// Wraps an automation sheet that was already resolved, skipping the lookup in Initialize.
		/// </summary>
		internal Worksheet(object comObject)
		{
			// comObject must already be a worksheet automation object; nothing here checks it, and
			// a null only fails on first use.
			this.comObject = comObject;
		}

		/// <summary>
		/// Inizializza una nuova istanza della classe <see cref="Worksheet" />.
		/// </summary>
		/// <param name="worksheets">L'insieme dei fogli di lavoro.</param>
		/// <param name="sheetIndex">L'indice del foglio di lavoro.</param>
		public Worksheet(Worksheets worksheets, int sheetIndex)
		{
			// sheetIndex is 1-based as the automation Item lookup expects, unlike the 0-based cell
			// indexer; an index outside 1 to the sheet count ends up as an
			// IndexOutOfRangeException.
			this.Initialize(worksheets, sheetIndex);
		}

		/// <summary>
		/// Inizializza una nuova istanza della classe <see cref="Worksheet" />.
		/// </summary>
		/// <param name="worksheets">L'insieme dei fogli di lavoro.</param>
		/// <param name="sheetName">Il nome del foglio di lavoro.</param>
		public Worksheet(Worksheets worksheets, string sheetName)
		{
			// The name is matched by the spreadsheet's own Item lookup; no comparison happens
			// here.
			this.Initialize(worksheets, sheetName);
		}

		/// <summary>
		/// idWorkSheet is boxed so one lookup serves both forms: an int is read as a 1-based
		/// position, a string as the sheet name.
		/// </summary>
		void Initialize(Worksheets worksheets, object idWorkSheet)
		{
			// Only TargetInvocationException is translated; a null worksheets throws
			// NullReferenceException before the call and is not wrapped.
			try
			{
				// The lookup is done once here; the resulting reference is kept for the life of
				// the wrapper.
				this.comObject = worksheets.comObject.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, worksheets.comObject, new object[] { idWorkSheet });
			}
			catch (System.Reflection.TargetInvocationException error)
			{
				// Any automation failure, a missing name included, is reported as an index out of
				// range, with the original kept as the inner exception.
				throw new IndexOutOfRangeException("Index '" + idWorkSheet.ToString() + "' out of range.", error);
			}
		}
		#endregion Constructors

		#region Properties
		/// <summary>
		/// Recupera il nome del foglio di lavoro (Worksheet).
		/// </summary>
		public string Name
		{
			get
			{
				// ToString throws if the automation call returns null.
				return this.comObject.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, this.comObject, null).ToString();
			}
			set
			{
				// Setting Name renames the live sheet, so a later lookup by the old name no longer
				// finds it.
				this.comObject.GetType().InvokeMember("Name", System.Reflection.BindingFlags.SetProperty, null, this.comObject, new object[] { value });
			}
		}

		/// <summary>
		/// Restituisce l'intervallo occupato.
		/// </summary>
		public Range UsedRange
		{
			get
			{
				// A new Range wrapper is built on every read, each reflecting the used area at
				// that moment.
				return new Range(this.comObject.GetType().InvokeMember("UsedRange", System.Reflection.BindingFlags.GetProperty, null, this.comObject, null));
			}

		}

		/// <summary>
		/// Definisce se il foglio di lavoro è visibile o nascosto.
		/// </summary>
		public XlSheetVisibility Visible
		{
			get
			{
				// Reads the value as text and maps it back to the enum by name or number, so the
				// returned value must be defined in XlSheetVisibility.
				return (XlSheetVisibility)Enum.Parse(typeof(XlSheetVisibility), comObject.GetType().InvokeMember("Visible", System.Reflection.BindingFlags.GetProperty, null, this.comObject, null).ToString());
			}
			set
			{
				// The enum is passed boxed and marshalled as its underlying integer.
				this.comObject.GetType().InvokeMember("Visible", System.Reflection.BindingFlags.SetProperty, null, this.comObject, new object[] { value });
			}
		}

		/// <summary>
		/// Restituisce la raccolta di tutte le interrogazioni (<see cref="QueryTables" />) al foglio di lavoro.
		/// </summary>
		public QueryTables QueryTables
		{
			get
			{
				// Unlike Columns, a fresh QueryTables wrapper is built on every read.
				return new QueryTables(this);
			}
		}

		/// <summary>
		/// Recupera una cella specifica del foglio (<see cref="Worksheet" />).
		/// </summary>
		/// <param name="row">Indice della riga del foglio.</param>
		/// <param name="column">Indice della colonna del foglio.</param>
		public Cell this[int row, int column]
		{
			get
			{
				// The indexer is 0-based and adds 1 to both coordinates: [0, 0] is row 1, column
				// 1, the same cell as GetCell(1, 1).
				return this.GetCell(row + 1, column + 1);
			}
		}

		/// <summary>
		/// Restituisce i parametri relativi all'area di stampa.
		/// </summary>
		public PageSetup PageSetup
		{
			get
			{
				// Also fresh on every read; keep one instance when setting several options to
				// avoid repeated lookups.
				return new PageSetup(this);
			}
		}

		/// <summary>
		/// Definisce lo zoom del foglio.
		/// </summary>
		[Obsolete("The method Zoom is obsolete, use the property Zoom of PageSetup")]
		public bool Zoom
		{
			set
			{
				// Each setter looks up PageSetup again instead of keeping it, so nothing outlives
				// the call.
				object pageSetup = this.comObject.GetType().InvokeMember("PageSetup", System.Reflection.BindingFlags.GetProperty, null, this.comObject, null);
				pageSetup.GetType().InvokeMember("Zoom", System.Reflection.BindingFlags.SetProperty, null, pageSetup, new object[] { value });
			}
		}

		/// <summary>
		/// Rappresenta le pagine necessarie per stampare il foglio di lavoro.
		/// </summary>
		[Obsolete("The method FitToPagesWide is obsolete, use the property FitToPagesWide of PageSetup")]
		public int FitToPagesWide
		{
			set
			{
				object pageSetup = this.comObject.GetType().InvokeMember("PageSetup", System.Reflection.BindingFlags.GetProperty, null, this.comObject, null);
				// No range check here; the value is forwarded as given.
				pageSetup.GetType().InvokeMember("FitToPagesWide", System.Reflection.BindingFlags.SetProperty, null, pageSetup, new object[] { value });
			}
		}

		[Obsolete("The method FitToPagesTall is obsolete, use the property FitToPagesTall of PageSetup")]
		public int FitToPagesTall
		{
			set
			{
				object pageSetup = this.comObject.GetType().InvokeMember("PageSetup", System.Reflection.BindingFlags.GetProperty, null, this.comObject, null);
				pageSetup.GetType().InvokeMember("FitToPagesTall", System.Reflection.BindingFlags.SetProperty, null, pageSetup, new object[] { value });
			}
		}

		/// <summary>
		/// Built once and reused, so every read of Columns gives the same wrapper.
		/// </summary>
		Columns columns = null;
		/// <summary>
		/// Restituisce le colonne.
		/// </summary>
		public Columns Columns
		{
			get
			{
				// Lazy creation is not synchronized, so concurrent first reads may each build a
				// wrapper.
				if (columns == null)
					columns = new Columns(this);
				return columns;
			}
		}
		#endregion Properties

		#region Methods
		/// <summary>
		/// Rende attivo il foglio di lavoro corrente.
		/// </summary>
		public void Activate()
		{
			// Makes this the active sheet, which changes what any code working on the active sheet
			// sees.
			this.comObject.GetType().InvokeMember("Activate", System.Reflection.BindingFlags.InvokeMethod, null, this.comObject, null);
		}

		/// <summary>
		/// Restituisce una cella o un blocco di celle specifiche dal foglio ( <see cref="Worksheet" /> ).
		/// </summary>
		/// <param name="x">Indice della riga.</param>
		/// <param name="y">Indice della colonna.</param>
		/// <param name="value">Parametro opzionale. È il rfierimento che corrisponde all'intersezione tra una riga e una colonna specifiche.</param>
		public void Cells(int x, int y, object value)
		{
			// x and y go straight to the automation Cells property and are 1-based, unlike the
			// 0-based indexer.
			object cells = this.comObject.GetType().InvokeMember("Cells", System.Reflection.BindingFlags.GetProperty, null, this.comObject, new object[] { x, y });
			// The value is written at once; this method returns nothing even though its name
			// suggests a getter.
			cells.GetType().InvokeMember("Value", System.Reflection.BindingFlags.SetProperty, null, cells, new object[] { value });
		}

		/// <summary>
		/// Restituisce la cella corrente.
		/// </summary>
		public Cell GetCell(int row, int column)
		{
			// row and column are 1-based and not checked here; GetCell(1, 1) is the top-left cell.
			return new Cell(this, row, column);
		}

		/// <summary>
		/// Adatta la larghezza del foglio di lavoro in <see cref="Worksheet" />.
		/// </summary>
		public void AutoFit()
		{
			// AutoFit is applied to every column of the sheet, not just the used range.
			object columns = this.comObject.GetType().InvokeMember("Columns", System.Reflection.BindingFlags.GetProperty, null, this.comObject, null);
			columns.GetType().InvokeMember("AutoFit", System.Reflection.BindingFlags.InvokeMethod, null, columns, null);
		}

		/// <summary>
		/// Elimina il foglio di lavoro di <see cref="Worksheet"/>.
		/// </summary>
		public void Delete()
		{
			// Deletes the sheet in the workbook; this wrapper and any others for the same sheet
			// must not be used afterward.
			this.comObject.GetType().InvokeMember("Delete", System.Reflection.BindingFlags.InvokeMethod, null, this.comObject, null);
		}

		/// <summary>
		/// Effettua una copia del foglio di lavoro.
		/// </summary>
		/// <param name="before">Il foglio di lavoro (<see cref="Worksheet" />) che precede la copia.</param>
		/// <param name="after">Il foglio di lavoro (<see cref="Worksheet" />) che segue la copia.</param>
		public void Copy(Worksheet before, Worksheet after)
		{
			// A null before or after becomes Missing.Value, so that position is left out of the
			// Copy call.
			object wbefore = before != null ? before.comObject : this.missingValue,
				wafter = after != null ? after.comObject : this.missingValue;

			// With both null, both arguments are omitted and where the copy goes is left to the
			// spreadsheet.
			this.comObject.GetType().InvokeMember("Copy",
				System.Reflection.BindingFlags.InvokeMethod, null, this.comObject,
				new object[] { wbefore, wafter });
		}
		#endregion
	}
}
