/*
 * Starts or attaches to Excel through COM and exposes a few application settings, the workbook
 * collection and Quit, all by late-bound reflection on the stored handle. The Workbooks wrapper is
 * created on first use and then reused, and enumerating the application enumerates those
 * workbooks. Dispose only drops the handle, so call Quit first; any member call after Dispose
 * fails on the null handle.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Belreto.Framework.Report.Excel
{
    public class ExcelApplication : AbstractRangeContainer, IDisposable, IEnumerable<Workbook>
    {
        private Workbooks workbooks;

        /// <summary>
        /// Creating a new instance is tried first. On any exception the constructor attaches to a
        /// running instance instead, and if none is running that second call throws to the caller.
        /// </summary>
        public ExcelApplication()
        {
            try
            {
                comObject = Activator.CreateInstance(Type.GetTypeFromProgID("Excel.Application"));
            }
            catch
            {
                comObject = Marshal.GetActiveObject("Excel.Application");
            }
        }

        // properties
        public Workbooks Workbooks
        {
            get
            {
                if (workbooks == null)
                {
                    workbooks = new Workbooks(this);
                }
                return workbooks;
            }
        }

        public bool Visible
        {
            get
            {
                // This is a direct cast, so the call must return a boxed bool or it throws
                // InvalidCastException.
                return (bool)comObject.GetType().InvokeMember("Visible",
                        BindingFlags.GetProperty, null, comObject, null);
            }
            set
            {
                object[] args = new object[] { value };

                comObject.GetType().InvokeMember("Visible",
                        BindingFlags.SetProperty, null, comObject, args);
            }
        }

        /// <summary>
        /// The public name WindowsState maps to the COM property WindowState.
        /// </summary>
        public int WindowsState
        {
            get
            {
                return (int)comObject.GetType().InvokeMember("WindowState",
                               BindingFlags.GetProperty, null, comObject, null);
            }
            set
            {
                object[] args = new object[] { value };
                comObject.GetType().InvokeMember("WindowState",
                               BindingFlags.SetProperty, null, comObject, args);
            }
        }

        public bool DisplayAlerts
        {
            get
            {
                return (bool)comObject.GetType().InvokeMember("DisplayAlerts",
                        BindingFlags.GetProperty, null, comObject, null);
            }
            set
            {
                object[] args = new object[] { value };

                comObject.GetType().InvokeMember("DisplayAlerts",
                        BindingFlags.SetProperty, null, comObject, args);
            }
        }

        public void Quit()
        {
            comObject.GetType().InvokeMember("Quit",
                                BindingFlags.InvokeMethod,
                                 null, comObject, null);
        }

        /// <summary>
        /// The handle is cleared before the workbooks are disposed, and Excel is not told to quit
        /// here.
        /// </summary>
        public void Dispose()
        {
            comObject = null;

            if (workbooks != null)
            {
                workbooks.Dispose();
            }
        }



        public IEnumerator<Workbook> GetEnumerator()
        {
            return this.Workbooks.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
