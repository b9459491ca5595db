/*
 * Holds the modules offered for selection, sorted non-demo first and then by Id, beside an
 * initially empty collection for the chosen ones.
 */
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.Models
{
    public class ModuleSelectorModel : ObservableObject
    {
        public class ModuleEx : Module
        {
            public ModuleEx(XElement xModule, bool isDemo, bool isNewlyAdded = false, bool isDeleted = false) : base(xModule, isDemo, isNewlyAdded, isDeleted) { }

            public bool HasNoLicensesInInventory { get; set; }

            /// <summary>
            /// Hides the base Name rather than overriding it, so the "DEMO " prefix appears only
            /// when the object is accessed through a ModuleEx reference.
            /// </summary>
            public new string Name
            {
                get
                {
                    return (IsDemo ? "DEMO " : String.Empty) + base.Name;
                }
            }

        }

        public ObservableCollection<ModuleEx> AvailableModules { get; set; }
        public ObservableCollection<ModuleEx> SelectedModules { get; set; }

        public ModuleSelectorModel(ObservableCollection<ModuleEx> availableModules)
        {
            SelectedModules = new ObservableCollection<ModuleEx>();
            // Sorts into a new collection and leaves the caller's collection untouched; false
            // sorts before true, so demo modules come last.
            AvailableModules = new ObservableCollection<ModuleEx>(availableModules.OrderBy(e => e.IsDemo).ThenBy(e => e.Id));
        }

    }
}
