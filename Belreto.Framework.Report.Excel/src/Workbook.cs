/*
 * Wraps one workbook, either created blank or opened from a file, and exposes its sheets, the
 * active sheet, activation, saving and closing through late-bound reflection. The worksheet
 * collection wrapper is made on first use and then reused, and enumerating the workbook enumerates
 * that collection. Dispose neither saves nor closes, so Save, SaveAs or Close must come before it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Belreto.Framework.Report.Excel
{
    public class Workbook : IDisposable, IEnumerable<Worksheet>
    {
        internal object comObject;
        private Worksheets sheets;

        /// <summary>
        /// Calls Add on the workbook collection, which creates a new blank workbook.
        /// </summary>
        public Workbook(Workbooks workbooks)
        {
            comObject = workbooks.comObject.GetType().InvokeMember("Add",
                                  BindingFlags.InvokeMethod,
                                  null, workbooks.comObject, null);
        }

        /// <summary>
        /// Calls Open with only the path, and the opened file becomes this workbook.
        /// </summary>
        public Workbook(Workbooks workbooks, string templatePath)
        {
            comObject = workbooks.comObject.GetType().InvokeMember("Open",
                                  BindingFlags.InvokeMethod,
                                  null, workbooks.comObject,
                                  new object[] { templatePath });
        }

        /// <summary>
        /// UpdateLinks goes in as Open's second positional argument and controls how external links
        /// are updated on opening.
        /// </summary>
        public Workbook(Workbooks workbooks, string templatePath, XlUpdateLinks updateLinks)
        {
            comObject = workbooks.comObject.GetType().InvokeMember("Open",
                                  BindingFlags.InvokeMethod,
                                  null, workbooks.comObject,
                                  new object[] { templatePath, updateLinks });
        }

        public Worksheets Worksheets
        {
            get
            {
                if (sheets == null)
                {
                    sheets = new Worksheets(this);
                }
                return sheets;
            }
        }

        public Worksheet ActiveSheet 
        {
            get
            {
                // A new Worksheet wrapper is built on each read for whichever sheet is active at
                // that moment.
                return new Worksheet(comObject.GetType().InvokeMember("ActiveSheet",
                                     BindingFlags.GetProperty,
                                     null, comObject, null));
            }
        }

        public void Activate()
        {
            comObject.GetType().InvokeMember("Activate",
                                  BindingFlags.InvokeMethod,
                                  null, comObject, null);
        }

        public void SaveAs(string fileName)
        {
            comObject.GetType().InvokeMember("SaveAs",
                                  BindingFlags.InvokeMethod,
                                  null, comObject,
                                  new object[] { fileName });
        }

        public void Save()
        {
            comObject.GetType().InvokeMember("Save",
                                  BindingFlags.InvokeMethod,
                                  null, comObject, null);
        }

        public void Close()
        {
            comObject.GetType().InvokeMember("Close",
                                  BindingFlags.InvokeMethod,
                                  null, comObject,
                                  new object[3]);
        }


        public void Dispose()
        {
            // The handle is dropped before the sheets are disposed, so any later member call on
            // this object fails on the null handle.
            comObject = null;
            if (sheets != null)
            {
                sheets.Dispose();
            }
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return this.Worksheets.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

}
