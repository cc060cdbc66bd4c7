/*
 * Holds three hardware identifier strings that are passed in at construction and exposed
 * read-only. The property names do not match the fields: HDDNumber1 returns the disk number,
 * HDDNumber2 returns the processor number and HDDNumber3 returns the BIOS number. The constructor
 * takes them in the order disk, BIOS, processor.
 */
using System;
using System.Reflection;
using System.Threading;
using SOLRELIO;

namespace PRINENOR.LorsaVan.LicenseWizard
{
    public class CustomerComputerDetails
    {
        private string _hDDNumber;
        private string _processorNumber;
        private string _bIOSNumber;

        public string HDDNumber1
        {
            get { return _hDDNumber; }
        }
        public string HDDNumber2
        {
            get { return _processorNumber; }
        }
        public string HDDNumber3
        {
            get { return _bIOSNumber; }
        }

        /// <summary>
        /// Arguments are stored as given, and null values are kept as null.
        /// </summary>
        public CustomerComputerDetails(string hDDNumber, string bIOSNumber, string processorNumber)
        {
            try
            {
                _hDDNumber = hDDNumber;
                _bIOSNumber = bIOSNumber;
                _processorNumber = processorNumber;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
        }
    }
}
