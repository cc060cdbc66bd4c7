namespace PRINENOR.LorsaVan.LicenseWizard.FeaturesManager
{
    /// <summary>
    /// Class describes the Customer Properties.
    /// </summary>
    public class Customer
    {
        /// <summary>
        /// Plain data holder. No value is checked or normalised, and any field may be null.
        /// </summary>
        private string _customerSerialNo;
        private string _customerName;
        private string _customerCompany;
        private string _customerSite;
        private CustomerComputerDetails _customerComputerProps;
        /// <summary>
        /// Stored exactly as given. Nothing here checks its format.
        /// </summary>
        private string _validRegistrationCode;

        /// <summary>
        /// Valid Registration code.
        /// </summary>
        public string ValidRegistrationCode
        {
            get { return _validRegistrationCode; }
            set { _validRegistrationCode = value; }
        }

        /// <summary>
        /// Gets or sets the customer serial no.
        /// </summary>
        /// <value>The customer serial no.</value>
        public string CustomerSerialNo
        {
            get
            { return _customerSerialNo; }
            set
            { _customerSerialNo = value; }
        }

        /// <summary>
        /// Gets or sets the customer name.
        /// </summary>
        /// <value>The customer name.</value>
        public string CustomerName
        {
            get
            { return _customerName; }
            set
            { _customerName = value; }
        }

        /// <summary>
        /// Gets or sets the customer site.
        /// </summary>
        /// <value>The customer site.</value>
        public string CustomerSite
        {
            get
            { return _customerSite; }
            set
            { _customerSite = value; }
        }

        /// <summary>
        /// Gets or sets the customer company.
        /// </summary>
        /// <value>The customer company.</value>
        public string CustomerCompany
        {
            get
            { return _customerCompany; }
            set
            { _customerCompany = value; }
        }

        /// <summary>
        /// Gets the customer computer props.
        /// </summary>
        /// <returns>The customer computer props.</returns>
        internal CustomerComputerDetails GetComputerDetails()
        {
            // Computer details are reached through internal methods rather than a property, so
            // only this assembly can read or replace them.
            return _customerComputerProps;
        }

        /// <summary>
        /// Sets the customer computer props.
        /// </summary>
        /// <param name="details">The customer computer props.</param>
        internal void SetComputerDetails(CustomerComputerDetails details)
        {
            // Keeps the reference it is given. Passing null clears the details.
            _customerComputerProps = details;
        }
    }
}
