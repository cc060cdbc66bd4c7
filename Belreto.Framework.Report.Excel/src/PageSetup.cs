/*
 * Reads and writes a worksheet's print settings, such as header and footer text, print title rows,
 * zoom, fit-to-pages counts, gridlines, horizontal centering and orientation. The constructor
 * fetches the sheet's PageSetup object once, and every property then forwards to it by late-bound
 * reflection. Getters differ in how they turn the returned object into a .NET type. The string and
 * bool properties and the fit-to-pages counts use direct casts that need the exact boxed type,
 * Zoom converts the value, and Orientation parses its text form.
 */
using System;
using System.Reflection;

namespace Belreto.Framework.Report.Excel
{
    public class PageSetup
    {
        internal object comObject;

        /// <summary>
        /// The PageSetup handle is taken once here, so every later property call goes to this same
        /// object rather than to a fresh lookup.
        /// </summary>
        public PageSetup(Worksheet worksheet)
        {
            comObject = worksheet.comObject.GetType().InvokeMember("PageSetup",
                                BindingFlags.GetProperty,
                                 null, worksheet.comObject, null);
        }

        /// <summary>
        /// Casting a null result to string yields null, but a result that is not a string throws
        /// InvalidCastException.
        /// </summary>
        public string PrintTitleRows
        {
            get
            {
                return (string)comObject.GetType().InvokeMember("PrintTitleRows",
                        BindingFlags.GetProperty, null, comObject, null);
            }
            set
            {
                comObject.GetType().InvokeMember("PrintTitleRows",
                        BindingFlags.SetProperty, null, comObject, new object[] { value });
            }
        }

        public int Zoom
        {
            get
            {
                // Convert.ToInt32 accepts any convertible result where a direct cast would throw.
                // A boxed double converts here, and a boxed bool becomes 1 for true or 0 for
                // false.
                return Convert.ToInt32(comObject.GetType().InvokeMember("Zoom",
                        BindingFlags.GetProperty, null, comObject, null));
            }
            set
            {
                // Both bounds are inclusive: 10 and 400 are accepted, while 9 or 401 throw before
                // the COM object is touched, so the current setting stays unchanged.
                if (value < 10 || value > 400)
                {
                    throw new ArgumentOutOfRangeException("The value must be between 10 and 400");
                }
                comObject.GetType().InvokeMember("Zoom",
                        BindingFlags.SetProperty, null, comObject,
                        new object[] { value });
            }
        }

        public int FitToPagesWide
        {
            get
            {
                // Unlike Zoom, this getter uses a direct cast, which succeeds only if the call
                // returns a boxed Int32.
                return (int)comObject.GetType().InvokeMember("FitToPagesWide",
                        BindingFlags.GetProperty, null, comObject, null);
            }
            set
            {
                comObject.GetType().InvokeMember("FitToPagesWide",
                        BindingFlags.SetProperty, null, comObject, new object[] { value });
            }
        }

        public int FitToPagesTall
        {
            get
            {
                return (int)comObject.GetType().InvokeMember("FitToPagesTall",
                        BindingFlags.GetProperty, null, comObject, null);
            }
            set
            {
                comObject.GetType().InvokeMember("FitToPagesTall",
                        BindingFlags.SetProperty, null, comObject, new object[] { value });
            }
        }

        /// <summary>
        /// All header and footer properties follow one pattern: the text is sent unchanged, so any
        /// codes inside it are left for Excel to interpret.
        /// </summary>
        public string CenterFooter
        {
            get
            {
                return (string)comObject.GetType().InvokeMember("CenterFooter",
                        BindingFlags.GetProperty, null, comObject, null);
            }
            set
            {
                comObject.GetType().InvokeMember("CenterFooter",
                        BindingFlags.SetProperty, null, comObject, new object[] { value });
            }
        }

        public string RightFooter
        {
            get
            {
                return (string)comObject.GetType().InvokeMember("RightFooter",
                        BindingFlags.GetProperty, null, comObject, null);
            }
            set 
            {
                comObject.GetType().InvokeMember("RightFooter",
                        BindingFlags.SetProperty, null, comObject, new object[] { value });
            }
        }

        public string LeftFooter
        {
            get
            {
                return (string)comObject.GetType().InvokeMember("LeftFooter",
                        BindingFlags.GetProperty, null, comObject, null);
            }
            set
            {
                comObject.GetType().InvokeMember("LeftFooter",
                        BindingFlags.SetProperty, null, comObject, new object[] { value });
            }
        }

        public string CenterHeader
        {
            get
            {
                return (string)comObject.GetType().InvokeMember("CenterHeader",
                        BindingFlags.GetProperty, null, comObject, null);
            }
            set 
            {
                comObject.GetType().InvokeMember("CenterHeader",
                        BindingFlags.SetProperty, null, comObject, new object[] { value });
            }
        }

        public string RightHeader
        {
            get
            {
                return (string)comObject.GetType().InvokeMember("RightHeader",
                        BindingFlags.GetProperty, null, comObject, null);
            }
            set
            {
                comObject.GetType().InvokeMember("RightHeader",
                        BindingFlags.SetProperty, null, comObject, new object[] { value });
            }
        }

        public string LeftHeader
        {
            get
            {
                return (string)comObject.GetType().InvokeMember("LeftHeader",
                        BindingFlags.GetProperty, null, comObject, null);
            }
            set
            {
                comObject.GetType().InvokeMember("LeftHeader",
                        BindingFlags.SetProperty, null, comObject, new object[] { value });
            }
        }

        /// <summary>
        /// This getter uses a direct bool cast, so a null result or one that is not a bool throws.
        /// </summary>
        public bool PrintGridlines
        {
            get
            {
                return (bool)comObject.GetType().InvokeMember("PrintGridlines",
                        BindingFlags.GetProperty, null, comObject, null);
            }
            set
            {
                comObject.GetType().InvokeMember("PrintGridlines",
                        BindingFlags.SetProperty, null, comObject, new object[] { value });
            }
        }

        public bool CenterHorizontally
        {
            get
            {
                return (bool)comObject.GetType().InvokeMember("CenterHorizontally",
                        BindingFlags.GetProperty, null, comObject, null);
            }
            set
            {
                comObject.GetType().InvokeMember("CenterHorizontally",
                        BindingFlags.SetProperty, null, comObject, new object[] { value });

            }
        }

        public XlPageOrientation Orientation
        {
            get
            {
                object result = comObject.GetType().InvokeMember("Orientation",
                        BindingFlags.GetProperty, null, comObject, null);

                // Enum.Parse accepts a numeric string, so a result of 2 becomes the member whose
                // value is 2. A number with no matching member still parses into an unnamed enum
                // value rather than throwing.
                return (XlPageOrientation)Enum.Parse(
                    typeof(XlPageOrientation), result.ToString());
            }
            set
            {
                // The enum value is passed boxed and is marshalled to COM as its underlying
                // integer.
                comObject.GetType().InvokeMember("Orientation",
                        BindingFlags.SetProperty, null, comObject, new object[] { value });
            }
        }
    }
}
