using System;
using System.Collections;
using System.Collections.Generic;


namespace Belreto.Framework.Report.Excel
{
	/// <summary>
	/// Rappresenta l'insieme degli oggetti <see cref="Worksheet" /> all'interno del gestore di applicazioni <see cref="ExcelApplication" />.
	/// </summary>
	public class Worksheets : IDisposable, IEnumerable<Worksheet>
	{
		#region Properties
		/// <summary>
		/// Late-bound Worksheets collection of the owning workbook; every Worksheet built from this
		/// instance reads it.
		/// </summary>
		internal object comObject;
		#endregion

		#region Constructors
		/// <summary>
		/// Inizializza una nuova istanza della classe <see cref="Worksheets"/>.
		/// </summary>
		/// <param name="workbook">Il gestore dei documenti Excel.</param>
		public Worksheets(Workbook workbook)
		{
			// workbook.comObject must be set, otherwise GetType throws before any automation call.
			this.comObject = workbook.comObject.GetType().InvokeMember("Worksheets", System.Reflection.BindingFlags.GetProperty, null, workbook.comObject, null);
		}
		#endregion

		#region Indexer
		/// <summary>
		/// Restituisce il foglio di lavoro (<see cref="Worksheet" />) all'indice specificato in <see cref="Worksheets" />.
		/// </summary>
		/// <param name="index">Il foglio di lavoro da restituire.</param>
		public Worksheet this[int index]
		{
			get
			{
				// The index goes to the automation Item property unchanged, so it is 1-based: 1 is
				// the first sheet.
				return this.GetItem(index);
			}
		}

		/// <summary>
		/// Restituisce il foglio di lavoro (<see cref="Worksheet" />) nel nome specificato in <see cref="Worksheets" />.
		/// </summary>
		/// <param name="sheetName">Il nome del foglio di lavoro da restituire.</param>
		public Worksheet this[string sheetName]
		{
			get
			{
				return this.GetItem(sheetName);
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Restituisce il foglio di lavoro (<see cref="Worksheet" />) all'indice specificato in <see cref="Worksheets" />.
		/// </summary>
		/// <param name="index">Il foglio di lavoro da restituire.</param>
		public Worksheet GetItem(int index)
		{
			// Each call builds a new wrapper, so two calls with the same index give distinct
			// Worksheet objects over the same sheet.
			return new Worksheet(this, index);
		}

		/// <summary>
		/// Restituisce il foglio di lavoro (<see cref="Worksheet" />) nel nome specificato in <see cref="Worksheets" />.
		/// </summary>
		/// <param name="sheetName">Il nome del foglio di lavoro da restituire.</param>
		public Worksheet GetItem(string sheetName)
		{
			return new Worksheet(this, sheetName);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Rappresenta il numero di active worksheet.
		/// </summary>
		public int Count
		{
			get
			{
				// The value is turned into text and parsed again; it fails only if the property
				// returns something other than a number.
				return Convert.ToInt32(comObject.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, comObject, null).ToString());
			}
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Rilascia i riferimenti agli oggetti <see cref="Worksheets" />.
		/// </summary>
		public void Dispose()
		{
			// Only the reference is dropped; Worksheet wrappers already handed out keep their own
			// references.
			this.comObject = null;
		}
		#endregion

		#region IEnumerable Members
		public IEnumerator<Worksheet> GetEnumerator()
		{
			// Count is read again on each pass, so deleting sheets while enumerating shortens the
			// loop instead of running past the end.
			for (int i = 1; i <= this.Count; i++)
				yield return this.GetItem(i);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		#endregion
	}
}
