/*
 * Wraps one worksheet cell as a late-bound COM object and reads or writes its value, fill color
 * and bold flag. Both constructors resolve the cell handle once through the worksheet's handle.
 * Every property then goes back to that stored handle by reflection, and fetches the Interior or
 * Font sub-object again on each access instead of caching it.
 */
using System;
using System.Reflection;
using System.Drawing;

namespace Belreto.Framework.Report.Excel
{
    public class Cell
    {
        internal object comObject;

        /// <summary>
        /// Looks the cell up by its text address, such as "B2", through the worksheet's Range
        /// property.
        /// </summary>
        public Cell(Worksheet sheet, string cellName)
        {
            comObject = sheet.comObject.GetType().InvokeMember("Range",
                      BindingFlags.GetProperty,
                      null, sheet.comObject, new object[] { cellName });
        }

        /// <summary>
        /// Passes the row and then the column to the worksheet's Cells property, so (2, 3) selects
        /// the cell in the second row and third column.
        /// </summary>
        public Cell(Worksheet sheet, int row, int column)
        {
            object[] parameters = new Object[] { row, column };

            comObject = sheet.comObject.GetType().InvokeMember("Cells",
                      BindingFlags.GetProperty,
                      null, sheet.comObject, parameters);
        }

        public object Value
        {
            get
            {
                return comObject.GetType().InvokeMember("Value",
                                     BindingFlags.GetProperty,
                                     null, comObject, null);
            }
            set
            {
                comObject.GetType().InvokeMember("Value",
                                     BindingFlags.SetProperty,
                                     null, comObject, new object[] { value });

            }
        }

        public Color Color 
        {
            get
            {
                object interior = comObject.GetType().InvokeMember("Interior",
                                     BindingFlags.GetProperty,
                                     null, comObject, null);

                object ole = interior.GetType().InvokeMember("Color",
                                     BindingFlags.GetProperty,
                                     null, interior, null);
                // Convert.ToInt32 accepts whatever numeric type comes back, where a plain cast
                // would need an exact boxed int. FromOle reads an OLE color whose low byte is red,
                // so 255 gives pure red.
                return ColorTranslator.FromOle(Convert.ToInt32(ole));
            }
            set
            {
                object interior = comObject.GetType().InvokeMember("Interior",
                                     BindingFlags.GetProperty,
                                     null, comObject, null);

                // ToOle packs the color the same way, so Color.Red is written as 255.
                interior.GetType().InvokeMember("Color", 
                                     BindingFlags.SetProperty, 
                                     null, interior,
                                     new object[] { ColorTranslator.ToOle(value) });
                
            }

        }

        public bool IsBold
        {
            get
            {
                object font = comObject.GetType().InvokeMember("Font",
                                                   BindingFlags.GetProperty,
                                                   null, comObject, null);

                // Convert.ToBoolean turns a null result into false rather than throwing.
                return Convert.ToBoolean(font.GetType().InvokeMember("Bold",
                                                         BindingFlags.GetProperty,
                                                         null, font, null));
            }
            set
            {
                object font = comObject.GetType().InvokeMember("Font",
                                                   BindingFlags.GetProperty,
                                                   null, comObject, null);

                font.GetType().InvokeMember("Bold", BindingFlags.SetProperty,
                                             null, font, new object[] { value });
            }
        }
    }
}
