/*
 * Wraps an IPlayerTestCategory tree for data binding. The constructor wraps each subcategory
 * recursively, so the whole presenter tree is built once, up front. Name, the test counts and
 * Tests read through to the wrapped category. IsSelected and IsExpanded hold per-node view state.
 */
using Evvanor.VR.ViewModel.Models;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using System.Linq;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class CategoryPresenter : ObservableObject
    {
        /// <summary>
        /// Nodes start expanded, so bindings see every level open at first.
        /// </summary>
        private bool _isExpanded = true;

        public IPlayerTestCategory PlayerTestCategory
        {
            get => _playerTestCategory;
            set
            {
                // Subcategories is not rebuilt here, so after a replacement it still holds
                // presenters for the earlier category's children.
                _playerTestCategory = value;
                RaisePropertyChanged("PlayerTestCategory");
                RaisePropertyChanged("Name");
                RaisePropertyChanged("PassedTestsAmount");
                RaisePropertyChanged("AllTestsAmount");
                RaisePropertyChanged("Tests");
            }
        }

        public CategoryPresenter(IPlayerTestCategory category)
        {
            PlayerTestCategory = category;
            // Recursion stops at categories whose Subcategories sequence is empty.
            Subcategories = new ObservableCollection<CategoryPresenter>(
                PlayerTestCategory.Subcategories.Select(c => new CategoryPresenter(c)));
        }
        private CategoryPresenter() { }
        
        private IPlayerTestCategory _playerTestCategory;
     
        public string Name => PlayerTestCategory.Name;

        public int PassedTestsAmount => PlayerTestCategory.PassedTestsAmount;

        public int AllTestsAmount => PlayerTestCategory.AllTestsAmount;

        /// <summary>
        /// Each read copies the tests into a new collection, so edits to the returned collection
        /// are not kept.
        /// </summary>
        public ObservableCollection<ViewModel.Helpers.TestAutomation.Test> Tests
            => new ObservableCollection<ViewModel.Helpers.TestAutomation.Test>(PlayerTestCategory.Tests);

        private ObservableCollection<CategoryPresenter> _subcategories;
        public ObservableCollection<CategoryPresenter> Subcategories { get => _subcategories; set { _subcategories = value; RaisePropertyChanged("Subcategories"); } }

        private bool _isSelected;

        public bool IsSelected { get => _isSelected; set { _isSelected = value; RaisePropertyChanged("IsSelected"); } }

        public bool IsExpanded { get => _isExpanded; set { _isExpanded = value; RaisePropertyChanged("IsExpanded"); } }
    }
}
