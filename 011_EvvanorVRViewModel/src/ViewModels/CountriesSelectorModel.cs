/*
 * Carries a country selection to the countries selector and back: the selector reads the lists and
 * flag, then writes its result onto this same instance.
 */
using System.Collections.Generic;


namespace Evvanor.VR.ViewModel.ViewModels
{
    public class CountriesSelectorModel
    {
        public List<string> SelectedCountries { get; set; }
        public List<string> AllowedCountries { get; set; }
        public List<string> DisallowedCountries { get; set; }
        public bool CanceledEdit { get; set; }
        public bool AllowSelectionOfAll { get; }
        public bool AllSelected { get; set; }

        public CountriesSelectorModel(List<string> selectedCountriesList = null, List<string> allowedCountries = null, List<string> disallowedCountries = null, bool allowSelectionOfAll = false)
        {
            // A null selection becomes an empty list, while null allowed or disallowed lists stay
            // null and mean no restriction in the view model.
            SelectedCountries = selectedCountriesList ?? new List<string>();
            AllowedCountries = allowedCountries;
            DisallowedCountries = disallowedCountries;
            AllowSelectionOfAll = allowSelectionOfAll;
        }
    }
}
