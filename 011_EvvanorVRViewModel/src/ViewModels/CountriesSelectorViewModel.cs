/*
 * Lets the user pick countries from a searchable list and returns the choice through a
 * CountriesSelectorModel. Initialize takes the model, resets the filter and the all-selected flag,
 * then builds the country list with the model's selection marked and moved to the top and its
 * allowed or disallowed lists applied. The Countries getter re-filters the stored list on every
 * read, and FilterCountriesCommand only re-raises Countries so the view reads it again. Finish
 * writes the selected ISO region names back to the model before navigating back, while Back only
 * marks the edit as canceled.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Evvanor.VR.Contracts;
using Evvanor.Common.Services;
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.ViewModel.Helpers.Entities;


namespace Evvanor.VR.ViewModel.ViewModels
{

    public class CountriesSelectorViewModel : BaseViewModel, IViewModel
    {

        private Boolean _isBusy;
        /// <summary>
        /// Holds the full list after allowed or disallowed filtering; the text filter is applied on
        /// each read, not stored here.
        /// </summary>
        private ObservableCollection<Country> _countries;
        private String _filter;

        private INavigationService navigationService;
        private IDialogService dialogService;


        private Boolean _allSelected;

        /// <summary>
        /// Loads every country but sets no services or commands.
        /// </summary>
        public CountriesSelectorViewModel()
        {

            _countries = Country.GetAllCountries();

        }

        public CountriesSelectorViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            initializeCommands();
            RegisterMe<CountriesSelectorViewModel>(this);
        }

        public String Title
        {
            get
            {
                return dialogService.GetText("selectCountry");
            }
        }

        public String SubTitle
        {
            get { return string.Empty; }
        }

        public RelayCommand BackCommand
        {
            get;
            set;
        }

        public RelayCommand FinishCommand { get; set; }

        public RelayCommand FilterCountriesCommand { get; set; }

        public Boolean IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Each read builds a fresh collection from _countries, so a caller holds a snapshot and
        /// must read again after Filter changes.
        /// </summary>
        public ObservableCollection<Country> Countries {
            get
            {
                if (_countries != null)
                {

                    return filtredCountries();
                }
                else
                {
                    return new ObservableCollection<Country>();
                }
            }
            // Handlers come off the old countries first, so a replaced list no longer raises
            // IsAnythingSelected.
            set
            {
                if (_countries != null)
                {
                    foreach (Country c in _countries)
                    {
                        c.PropertyChanged -= Country_PropertyChanged;

                    }
                }

                // Disallowed wins when both lists are set, and Model must be assigned before this
                // setter runs or neither list applies. Example: DisallowedCountries ["DE"] drops
                // the country whose CountryISORegionName is "DE" and ignores AllowedCountries.
                if (Model?.DisallowedCountries != null)
                    _countries = new ObservableCollection<Country>(value.Where(c => !Model.DisallowedCountries.Contains(c.CountryISORegionName)));
                else if (Model?.AllowedCountries != null)
                    _countries = new ObservableCollection<Country>(value.Where(c => Model.AllowedCountries.Contains(c.CountryISORegionName)));
                else
                    _countries = value;

                foreach (Country c in _countries)
                {
                    c.PropertyChanged += Country_PropertyChanged;

                }
            }
        }

        /// <summary>
        /// Any property change on any country, not only IsSelected, re-raises IsAnythingSelected.
        /// </summary>
        private void Country_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("IsAnythingSelected");
        }

        
        public CountriesSelectorModel Model { get; set; }

        public bool IsAnyFilterOn
        {
            get
            {
                return _filter == string.Empty;
            }
        }

        public String Filter
        {
            get
            {
                // A null filter is replaced with an empty string on first read, so
                // filtredCountries never calls ToLower on null.
                return _filter ?? (_filter = string.Empty);
            }

            set
            {
                _filter = value;
                RaisePropertyChanged("Filter");
                RaisePropertyChanged("IsAnyFilterOn");
            }
        }

        public bool AllowSelectionOfAll
        {
            get
            {
                return Model != null && Model.AllowSelectionOfAll;
            }
        }

        public bool AllSelected
        {
            get { return _allSelected; }
            // Setting this to either value clears every country's IsSelected, so right after the
            // call the flag alone describes the selection.
            set
            {
                _allSelected = value;
                if (_countries != null)
                {
                    foreach (var country in _countries)
                    {
                        country.IsSelected = false;
                    }
                }
                RaisePropertyChanged("AllSelected");
                RaisePropertyChanged("IsAnythingSelected");
            }
        }

        public bool IsAnythingSelected
        {
            // Reads the filtered Countries, but selected countries pass every filter, so the
            // result does not depend on Filter.
            get { return Countries.Any(c => c.IsSelected) || AllSelected; }
        }

        public void Initialize(Object p, String visualStateName = null)
        {


            CountriesSelectorModel typedModel = p as CountriesSelectorModel;

            if (typedModel != null)
            {
                // Filter and AllSelected are reset before Model and Countries change; the
                // AllSelected setter clears selection on the previous list, which is then
                // replaced.
                this.Filter = string.Empty;
                this.AllSelected = false;
                //set model
                this.Model = typedModel;

                //set all items

                Countries = (Model.SelectedCountries != null) ? getSelectedCountries(Model.SelectedCountries) : Country.GetAllCountries();

                // Countries was assigned just above, after Model, so the allowed and disallowed
                // lists apply; these raises refresh the properties computed from the new state.
                RaisePropertyChanged("Countries");
                RaisePropertyChanged("AllowSelectionOfAll");
                RaisePropertyChanged("AllSelected");
                RaisePropertyChanged("IsAnythingSelected");
            }
            else
            {
                // Any argument that is not a CountriesSelectorModel, null included, throws.
                throw new EvvanorException("Invalid arguments when initializing countries selector view model.");
            }
        }

        private void initializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Canceling leaves SelectedCountries untouched and only flags the edit on the
                // shared model.
                Model.CanceledEdit = true;
                await this.navigationService.GoBack(base.Key);

            });


            FinishCommand = new RelayCommand(async () =>
                {
                    // Countries is filtered, but selected countries always pass the filter, so
                    // every selected one is captured. Example: with filter "fr" and DE selected,
                    // DE still reaches the list.
                    Model.SelectedCountries = Countries.Where(c => c.IsSelected).Select(c => c.CountryISORegionName).ToList();
                    if (Model.AllowSelectionOfAll)
                    {
                        // Written only when selecting all is offered; otherwise Model.AllSelected
                        // keeps its prior value.
                        Model.AllSelected = AllSelected;
                    }
                    await this.navigationService.GoBack(base.Key);
                });

            FilterCountriesCommand = new RelayCommand(() =>
                {
                    RaisePropertyChanged("Countries");
                });
        }

        private ObservableCollection<Country> getSelectedCountries(List<string> selectedCountries)
        {
            var res = new ObservableCollection<Country>();
            // The empty collection above is replaced at once by the full country list.
            res = Country.GetAllCountries();

            // ToList snapshots the matches so the loop can remove and insert. Each match moves to
            // index 0, so selected countries end up first in reverse order: from A, B, C with A
            // and C selected, A gives A, B, C, then C gives C, A, B.
            foreach (Country c in res.Where(c => selectedCountries.Contains(c.CountryISORegionName)).ToList())
            {
                c.IsSelected = true;
                res.Remove(c);
                res.Insert(0, c);

            }
            return res;
        }

        private ObservableCollection<Country> filtredCountries()
        {

            var filter = Filter.ToLower();
            var res = new ObservableCollection<Country>();

            foreach (Country c in _countries)
            {
                // Selected countries are always kept, so a filter never hides a choice.
                if (c.IsSelected)
                {
                    res.Add(c);
                    continue;
                }
                else
                {
                    // Matches case-insensitively on the name, a space and the ISO code, so typing
                    // a code finds a country whose name lacks it; an empty filter matches every
                    // country.
                    if ((c.CountryName + " " + c.CountryISORegionName).ToLower().Contains(filter))
                    {

                        res.Add(c);
                    }
                }
            }

            return res;
        }

        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key
        {
            get { return base.Key; }
        }
    }
}
