using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace Evvanor.VR.ViewModel.Helpers.Entities
{
    /// <summary>
    /// Countries have a <see cref="CountryISORegionName"/> telling in which area the country belongs
    /// </summary>
    public class Country : ObservableObject
    {
        #region private memebers

        private bool _isSelected;
        private string _countryName;
        private string _countryISORegionName;

        #endregion

        #region public properties

        /// <summary>
        /// The name is raised as a literal string, so it must be changed together with the property
        /// name.
        /// </summary>
        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; RaisePropertyChanged("IsSelected"); } }
        public string CountryName { get { return _countryName; } }
        public string CountryISORegionName { get { return _countryISORegionName; } }

        #endregion

        #region constructors

        /// <summary>
        /// New countries always start unselected.
        /// </summary>
        public Country(string name, string isoRegionName)
        {
            _isSelected = false;
            _countryName = name;
            _countryISORegionName = isoRegionName;
        }
        #endregion

        #region public functions

        /// <summary>
        /// Return a collection of <see cref="Country"/> containing the name of the country and the code the corresponds to the ISO 3 number region name.
        /// </summary>
        public static ObservableCollection<Country> GetAllCountries()
        {
            // Each call builds a new collection, so selection state is not shared between callers.
            var countryCollection = new ObservableCollection<Country>();
            
            // Each key is the country name and each value its ISO region name. Entries keep the
            // provider's order.
            foreach(var kvPair in CountryProvider.GetList(true))
            {
                countryCollection.Add(new Country(kvPair.Key, kvPair.Value));
            }

            return countryCollection;
        }

        #endregion

    }
}
