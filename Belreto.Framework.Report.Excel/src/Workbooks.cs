using System;
using System.Collections;
using System.Collections.Generic;

namespace Belreto.Framework.Report.Excel
{
	/// <summary>
	/// Rappresenta la colezione di elementi <see cref="Workbook" /> all'interno del gestore di applicazioni<see cref="ExcelApplication" />.
	/// </summary>
	public class Workbooks : IDisposable, IEnumerable<Workbook>
	{
		#region Properties
		/// <summary>
		/// Late-bound automation Workbooks collection of the application, fetched once in the
		/// constructor and set to null by Dispose.
		/// </summary>
		internal object comObject = null;
		/// <summary>
		/// Only the workbooks created or opened through this wrapper; workbooks already open in the
		/// application are never listed here or disposed by it.
		/// </summary>
		List<Workbook> workbookList = null;
		#endregion

		#region Constructors

		/// <summary>
		/// Inizializza una nuova istanza della classe <see cref="Workbooks" /> .
		/// </summary>
		/// <param name="application">Il gestore di applicazioni <see cref="ExcelApplication" />.</param>
		public Workbooks(ExcelApplication application)
		{
			// Reads the Workbooks property through reflection, so application.comObject must
			// already be set or this throws.
			this.comObject = application.comObject.GetType().InvokeMember("Workbooks", System.Reflection.BindingFlags.GetProperty, null, application.comObject, null);
			this.workbookList = new List<Workbook>();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Aggiunge a <see cref="Workbook" /> a <see cref="Workbooks" />.
		/// </summary>
		/// <returns><see cref="Workbook"/> - L'elemento <see cref="Workbook" /> aggiunto a <see cref="Workbooks" />.</returns>
		public Workbook Add()
		{
			// The Workbook constructor is given this collection and does the automation work; this
			// method only records the wrapper so Dispose can reach it.
			Workbook workbook = new Workbook(this);
			this.workbookList.Add(workbook);

			return workbook;
		}

		/// <summary>
		/// Apre un documento da file, stabilisce il percorso del documento da aprire e il tipo di aggoirnamento da realizzare per i riferimenti esterni.
		/// </summary>
		/// <param name="path">Il documento da aprire.</param>
		/// <param name="updateLinks"> Costante XlUpdateLinks che definisce l'aggiornamento dei riferimenti esterni dei file Microsoft Excel.</param>
		/// <returns><see cref="Workbook" /> - Il documento aperto.</returns>
		public Workbook Open(string path, XlUpdateLinks updateLinks)
		{
			Workbook workbook = new Workbook(this, path, updateLinks);
			this.workbookList.Add(workbook);

			return workbook;
		}

		/// <summary>
		/// Apre un documento da file, stabilisce il percorso del documento da aprire e se i riferimenti esterni debbano o meno essere aggiornati quando il documento viene caricato.
		/// </summary>
		/// <param name="path">Il documento da aprire.</param>
		/// <returns><see cref="Workbook" /> - Il documento aperto.</returns>
		public Workbook Open(string path)
		{
			Workbook workbook = new Workbook(this, path);
			this.workbookList.Add(workbook);

			return workbook;
		}

		/// <summary>
		/// Rilascia i riferimenti agli oggetti <see cref="Workbook" />.
		/// </summary>
		public void Dispose()
		{
			// The collection reference is dropped before the workbooks are disposed, so nothing
			// may use comObject after Dispose starts.
			this.comObject = null;

			// Distruggo ogni elemento presente nella lista
			foreach (Workbook workbook in workbookList)
			{
				// Entries are never null when added through Add or Open, so this check only guards
				// against a constructor that returned without failing.
				if (workbook != null)
					workbook.Dispose();
			}
		}
		#endregion

		#region IEnumerable Members
		public IEnumerator<Workbook> GetEnumerator()
		{
			// Enumerates the tracked wrappers in creation order, not the workbooks the application
			// reports.
			return this.workbookList.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		#endregion
	}
}
