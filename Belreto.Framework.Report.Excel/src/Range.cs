/*
 * Wraps an Excel range handle and forwards value, formatting, sizing, structural edits, subtotals
 * and borders to it through late-bound reflection. A Range is built either by address from a
 * container's Range property or, internally, from a handle returned by another range call;
 * EntireColumn, EntireRow and Resize use the internal route to return new wrappers. Each access
 * fetches the Interior, Font or Borders sub-object again. Getters convert their result either with
 * a direct cast or with a Convert call, and that choice decides whether an unexpected result type
 * throws.
 */
using System;
using System.Drawing;
using System.Reflection;

namespace Belreto.Framework.Report.Excel
{
    public class Range
    {
        internal object comObject;
        private int fontSize;

        /// <summary>
        /// Wraps an existing handle without any lookup, for ranges returned by other range calls.
        /// </summary>
        internal Range(object comObject)
        {
            this.comObject = comObject;
        }

        /// <summary>
        /// Looks up one address, for example "A1" or "A1:C3", through the container's Range
        /// property.
        /// </summary>
        public Range(AbstractRangeContainer rangeContainer, string rangeName)
        {
            comObject = rangeContainer.comObject.GetType().InvokeMember("Range",
                                  BindingFlags.GetProperty,
                                  null, rangeContainer.comObject, new object[] { rangeName });
        }

        /// <summary>
        /// Two corners give the block between them, so ("A1", "C3") covers A1:C3.
        /// </summary>
        public Range(AbstractRangeContainer rangeContainer, string from, string to)
        {
            object[] args = new object[2];

            args[0] = from;
            
            // A null second corner is replaced by Missing.Value, which COM treats as an omitted
            // argument, so ("A1", null) behaves like the single-address form.
            if (to != null)
                args[1] = to;
            else
                args[1] = Missing.Value;

            comObject = rangeContainer.comObject.GetType().InvokeMember("Range", 
                                  BindingFlags.GetProperty, 
                                  null, rangeContainer.comObject, args);
        }

        public object Value
        {
            get
            {
                // The value travels as a plain object both ways, and the setter sends it to COM
                // unchanged.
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

        /// <summary>
        /// Uses the same OLE conversion as Cell.Color: ToOle writes Color.Red as 255, and FromOle
        /// turns 255 back into red.
        /// </summary>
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
                return ColorTranslator.FromOle(Convert.ToInt32(ole));
            }
            set
            {
                object interior = comObject.GetType().InvokeMember("Interior",
                                     BindingFlags.GetProperty,
                                     null, comObject, null);

                interior.GetType().InvokeMember("Color", BindingFlags.SetProperty,
                                                null, interior,
                                                new object[] { ColorTranslator.ToOle(value) });
            }
        }

        /// <summary>
        /// ColorIndex is a palette index, not an RGB or OLE color, so its numbers cannot be used in
        /// place of Color values.
        /// </summary>
        public int ColorIndex
        {
            get
            {
                object interior = comObject.GetType().InvokeMember("Interior",
                                     BindingFlags.GetProperty,
                                     null, comObject, null);

                object c = interior.GetType().InvokeMember("ColorIndex",
                                     BindingFlags.GetProperty,
                                     null, interior, null);

                return Convert.ToInt32(c);
            }
            set
            {
                object interior = comObject.GetType().InvokeMember("Interior",
                    BindingFlags.GetProperty, null, comObject, null);

                interior.GetType().InvokeMember("ColorIndex",
                    BindingFlags.SetProperty, null, interior,
                    new object[] { value });
                
            }
        }

        /// <summary>
        /// This property is write-only, unlike Cell.IsBold, which can also be read.
        /// </summary>
        public bool IsBold 
        {
            set	{

                object font = comObject.GetType().InvokeMember("Font",
                    BindingFlags.GetProperty, null, comObject, null);

                font.GetType().InvokeMember("Bold", BindingFlags.SetProperty,
                    null, font, new object[] { value });
            }
        }

        /// <summary>
        /// Size writes Font.Size exactly as the FontSize setter does; use FontSize when the value
        /// also has to be read back.
        /// </summary>
        public int Size
        {
            set
            {

                object font = comObject.GetType().InvokeMember("Font",
                    BindingFlags.GetProperty, null, comObject, null);

                font.GetType().InvokeMember("Size", BindingFlags.SetProperty,
                    null, font, new object[] { value });
            }
        }

        /// <summary>
        /// The format text is passed through unchanged for Excel to interpret.
        /// </summary>
        public string NumberFormat {
            set {
                comObject.GetType().InvokeMember("NumberFormat", 
                    BindingFlags.SetProperty, null, comObject, 
                    new object[] { value }
                );
            }
        }

        /// <summary>
        /// The getter unboxes straight into Constants, so the boxed result must have that enum's
        /// underlying type.
        /// </summary>
        public Constants HorizontalAlignment
        {
            get
            {
                return (Constants)comObject.GetType().InvokeMember("HorizontalAlignment",
                                BindingFlags.GetProperty,
                                null, comObject, null);
            }
            set
            {
                comObject.GetType().InvokeMember("HorizontalAlignment",
                        BindingFlags.SetProperty, null, comObject, 
                        new object[] { value });
            }
        }

        public bool WrapText
        {
            get
            {
                // Convert.ToBoolean turns a null result into false.
                return Convert.ToBoolean(comObject.GetType().InvokeMember("WrapText",
                                  BindingFlags.GetProperty,
                                  null, comObject, null));
            }
            set 
            {
                comObject.GetType().InvokeMember("WrapText",
                        BindingFlags.SetProperty, null, comObject, new object[] { value });
            }
            
        }

        /// <summary>
        /// Returns a new wrapper on every call, covering the whole columns of this range; for
        /// example, B2:C4 gives columns B through C.
        /// </summary>
        public Range EntireColumn 
        {
            get 
            {
                return new Range( comObject.GetType().InvokeMember("EntireColumn",
                                  BindingFlags.GetProperty,
                                  null, comObject, null)
                );
            }
        }

        public double ColumnWidth
        {
            get 
            {
                return Convert.ToDouble(comObject.GetType().InvokeMember("ColumnWidth",
                                BindingFlags.GetProperty, null, comObject, null));
            }

            set 
            {
                comObject.GetType().InvokeMember("ColumnWidth", BindingFlags.SetProperty, null,
                    comObject,
                    new object[] { value }
                );
            }
        }

        public Range EntireRow
        {
            get
            {
                return new Range( comObject.GetType().InvokeMember("EntireRow",
                                  BindingFlags.GetProperty, null, comObject, null)
                );
            }
        }

        public double RowHeight {
            get 
            {
                return Convert.ToDouble(
                    comObject.GetType().InvokeMember("RowHeight",
                    BindingFlags.GetProperty,
                    null, comObject, null)
                );
            }
            
            set 
            {
                comObject.GetType().InvokeMember("RowHeight", 
                        BindingFlags.SetProperty, null, comObject, 
                        new object[] { value }
                );
            }
        }

        /// <summary>
        /// Copy places the range on the clipboard, and a later PasteSpecial on the target range
        /// pastes it, so Copy must run first.
        /// </summary>
        public void Copy() {
            comObject.GetType().InvokeMember("Copy",
                    BindingFlags.InvokeMethod, null, comObject, null);
        }

        [Obsolete("Use Insert(XlInsertShiftDirection) instead")]
        public void Insert()
        {
            // No shift direction is passed, so Excel's default decides which way the cells move.
            comObject.GetType().InvokeMember("Insert",
                    BindingFlags.InvokeMethod, null, comObject, null);
        }

        public void AutoFit() 
        {
            comObject.GetType().InvokeMember("AutoFit",
                    BindingFlags.InvokeMethod, null, comObject, null);
        }

        public void PasteSpecial()
        {
            comObject.GetType().InvokeMember("PasteSpecial",
                    BindingFlags.InvokeMethod, null, comObject, null);
        }

        /// <summary>
        /// Keeps the top-left cell and applies the new size, so A1 resized with (3, 2) gives A1:B3.
        /// The original range is left unchanged and a new wrapper is returned.
        /// </summary>
        public Range Resize(int rowSize, int columSize) 
        {
            return new Range(comObject.GetType().InvokeMember("Resize",
                          BindingFlags.GetProperty, null, comObject,
                          new object[] { rowSize, columSize }));
        }

        [Obsolete("Use Insert(XlInsertShiftDirection) instead")]
        public void Insert(int val)
        {
            // The integer is passed unchecked as Insert's first argument, the shift direction.
            comObject.GetType().InvokeMember("Insert",
                    BindingFlags.InvokeMethod, null, comObject,
                    new object[] { val });
        }

        public void Insert(XlInsertShiftDirection shiftDirection)
        {
            comObject.GetType().InvokeMember("Insert",
                    BindingFlags.InvokeMethod, null, comObject,
                    new object[] { shiftDirection });
        }

        /// <summary>
        /// No shift argument is passed, so Excel decides which way the remaining cells move.
        /// </summary>
        public void Delete() 
        {
            comObject.GetType().InvokeMember("Delete",
                    BindingFlags.InvokeMethod, null, comObject, null);
        }

        /// <summary>
        /// Arguments are packed in the positional order of Excel's Subtotal: group-by column,
        /// function, total list, replace, page breaks, then summary position. The object parameters
        /// go through unchanged, so totalList can be an array of column numbers such as new[] { 3,
        /// 4 }.
        /// </summary>
        public void Subtotal(int groupBy, XlConsolidationFunction function,
                    object totalList, object replace, object pageBreaks, 
                    XlSummaryRow summaryBelowData) 
        {
            object[] args = new object[6];

            args[0] = groupBy;
            args[1] = function;
            args[2] = totalList;
            args[3] = replace;
            args[4] = pageBreaks;
            args[5] = summaryBelowData;

            comObject.GetType().InvokeMember("Subtotal", BindingFlags.InvokeMethod,
                                    null, comObject, args);
        }

        /// <summary>
        /// Although it is a method, this sets the Formula property. For example,
        /// Formula("=SUM(A1:A3)") writes that formula, and this class offers no way to read it
        /// back.
        /// </summary>
        public void Formula(string textFormula)
        {
            comObject.GetType().InvokeMember("Formula",
                                BindingFlags.SetProperty, null, comObject,
                    new object[] { textFormula });
        }

        /// <summary>
        /// Borders(index) selects a single edge or inside line, so each call styles one border; to
        /// outline a range, call it once per edge.
        /// </summary>
        public void SetLineStyle(XlLineStyle value, XlBordersIndex index) 
        {
            object[] arguments = new object[1];
            arguments[0] = index;

            object border = comObject.GetType().InvokeMember("Borders",
                                     BindingFlags.GetProperty,
                                     null, comObject, arguments);

            border.GetType().InvokeMember("LineStyle", BindingFlags.SetProperty,
                                            null, border,
                                            new object[] { value });
        }

        public Constants VerticalAlignment
        {
            get
            {
                return (Constants)comObject.GetType().InvokeMember("VerticalAlignment",
                                BindingFlags.GetProperty,
                                null, comObject, null);
            }
            set
            {
                comObject.GetType().InvokeMember("VerticalAlignment",
                        BindingFlags.SetProperty, null, comObject, 
                        new object[] { value });
            }
        }

        /// <summary>
        /// Merge is called with no arguments, so the whole block becomes one merged cell.
        /// </summary>
        public void Merge()
        {
            comObject.GetType().InvokeMember("Merge",
                    BindingFlags.InvokeMethod, null, comObject, null);
        }

        public int FontSize
        {
            get 
            {
                object font = comObject.GetType().InvokeMember("Font",
                    BindingFlags.GetProperty, null, comObject, null);

                // Convert.ToInt32 rounds a fractional size to the nearest whole number, with ties
                // going to the even one. A half-point size set elsewhere therefore reads back
                // rounded: 10.5 gives 10 and 11.5 gives 12.
                return Convert.ToInt32(
                            font.GetType().InvokeMember("Size",
                                  BindingFlags.GetProperty,
                                  null, font, null)
                        );
            }
            set
            {

                object font = comObject.GetType().InvokeMember("Font",
                    BindingFlags.GetProperty, null, comObject, null);

                font.GetType().InvokeMember("Size", BindingFlags.SetProperty,
                    null, font, new object[] { value });
            }
        }

        public int FontColor
        {
            get
            {
                // FontColor is the font's palette ColorIndex, not an RGB value, unlike the
                // interior Color property.
                object font = comObject.GetType().InvokeMember("Font",
                    BindingFlags.GetProperty, null, comObject, null);

                return Convert.ToInt32(
                            font.GetType().InvokeMember("ColorIndex",
                                  BindingFlags.GetProperty,
                                  null, font, null)
                        );
            }
            set
            {

                object font = comObject.GetType().InvokeMember("Font",
                    BindingFlags.GetProperty, null, comObject, null);

                font.GetType().InvokeMember("ColorIndex", BindingFlags.SetProperty,
                    null, font, new object[] { value });
            }
        }
    }

}
