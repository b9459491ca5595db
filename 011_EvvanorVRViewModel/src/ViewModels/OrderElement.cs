/*
 * Presents one order line: it wraps a Product, shows its name (prefixed "DEMO " for demo
 * products), licence type and rounded total, and lets the user edit the unit price as text. A
 * successful parse of that text is written straight into the Product. An empty or unparseable
 * value is recorded as a validation error, the Product's price is left unchanged, and HasErrors
 * and GetErrors report it.
 */
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class OrderElement : ObservableObject, INotifyDataErrorInfo
    {
        #region Properties

        public int Id { get; }
        #endregion
        public string ProductName
        {
            get
            {
                string result = _product.IsDemo ? string.Format("DEMO {0}", _product.Name) : _product.Name;

                return result;
            }
        }

        private string _unitPrice;
        public string UnitPrice
        {
            get { return _unitPrice; }
            // Order matters here. The empty check first replaces or clears the previous UnitPrice
            // error, and then the parse may add a new one. "12.5" parses and sets
            // Product.UnitPrice to 12.5, while "abc" leaves the price as it was and marks the
            // field in error.
            set 
            { 
                _unitPrice = value; 
                CheckIfEmptyAndSetResetValidationError(_unitPrice, "UnitPrice");

                if (!string.IsNullOrEmpty(_unitPrice))
				{
					double number;
					// Parsing uses the current culture, so the decimal separator the user must
					// type depends on the system settings.
					if (double.TryParse(_unitPrice, out number))
					{
						_product.UnitPrice = number;
					}
					else
					{
						AddValidationError("UnitPrice", string.Empty);
					}
				}

				RaisePropertyChanged("UnitPrice");
				RaisePropertyChanged("Value");
				RaisePropertyChanged("HasErrors");
			}
        }

        /// <summary>
        /// Always the value stored in the Product, which can differ from the UnitPrice text while
        /// that text fails to parse.
        /// </summary>
        public double UnitPriceReadOnly{ get { return _product.UnitPrice; } }

        public double Quantity { get { return _product.Quantity; } }

        /// <summary>
        /// Any licence type other than Local or Online gives an empty string.
        /// </summary>
        public string Type
        {
            get
            {
                if (_product.Type == LicenceType.Local)
                {
                    return "local";
                }
                if (_product.Type == LicenceType.Online)
                {
                    return "online";
                }

                return "";
            }
        }

        public string Value
        {
            // Rounds to two decimals before formatting. A total of 10.456 is shown as "10.46" in
            // the current culture's number format.
            get { return Math.Round(_product.TotalPrice, 2).ToString(); }
        }

        #region INotifyDataErrorInfo

        /// <summary>
        /// Counts only this row's errors. The order view model ORs this across all rows.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return _validationErrors.Count > 0;
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Trigger an ErrorsChanged event
        /// </summary>
        /// <param name="propertyName"></param>
        private void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || !_validationErrors.ContainsKey(propertyName))
                return null;

            return _validationErrors[propertyName];
        }

		private void CheckIfEmptyAndSetResetValidationError(string value, string propertyName)
		{
			if (string.IsNullOrEmpty(value))
			{
				_validationErrors[propertyName] = new List<string> { string.Empty };
				RaiseErrorsChanged(propertyName);
			}
			else
			{
				_validationErrors.Remove(propertyName);
				RaiseErrorsChanged(propertyName);
			}
		}

		private void AddValidationError(string propertyName, string message)
		{
			if (_validationErrors.ContainsKey(propertyName))
				_validationErrors[propertyName].Add(message);
			else
				_validationErrors[propertyName] = new List<string>() { message };
			RaiseErrorsChanged(propertyName);
		}
		#endregion

        /// <summary>
        /// Assigning UnitPrice here runs the full setter against the product's current price. That
        /// validates the initial text and leaves the errors empty for a valid price.
        /// </summary>
        public OrderElement(int id, Product product)
        {
            Id = id;
            _product = product;
            UnitPrice = UnitPriceReadOnly.ToString();
        }

        /// <summary>
        /// Must be set before UnitPrice is assigned in the constructor, because the setter and
        /// UnitPriceReadOnly both read it.
        /// </summary>
        private Product _product;
        private Dictionary<string, ICollection<string>> _validationErrors = new Dictionary<string, ICollection<string>>();
    }
}
