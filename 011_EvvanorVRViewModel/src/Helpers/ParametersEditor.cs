/*
 * Opens an editor page for one parameter and works on a clone. Values are copied back to the
 * original only if the page leaves the model's Parameter set. The page is picked by parameter
 * type: common types share one default editor, and the rest are looked up by name on PageNames.
 * ParameterHasChanged records the outcome of the last EditParameter call, so read it after
 * awaiting that call.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using System;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.Helpers
{
     public class ParametersEditor 
    {
        private readonly INavigationService navigationService;
        public NavigationKeys Key { get; set; }
        public bool ParameterHasChanged { get; set; }

        public ParametersEditor(INavigationService navigationService, NavigationKeys key)
        {
            this.navigationService = navigationService;
            Key = key;
        }
        public async Task EditParameter(IParam param, bool isModificationsAllowed)
        {
            // Editing the clone keeps the caller's parameter untouched when the page is cancelled.
            var paramClone = param.Clone();
            var pageNames = new PageNames();
            var pageName = "";
            // For example, a type named Color gives "ParamColor", which is used only by the
            // reflection lookup in the default branch.
            var name = "Param" + param.Type.ToString();
            switch (param.Type)
            {
                case ParamTypes.Bool:
                case ParamTypes.DurationRule:
                case ParamTypes.Float:
                case ParamTypes.FloatSerie:
                case ParamTypes.IntEnum:
                case ParamTypes.IntEnumFromList:
                case ParamTypes.IntEnumSerie:
                case ParamTypes.IntRangeSerie:
                case ParamTypes.IntSerie:
                case ParamTypes.Password:
                case ParamTypes.PositionRule:
                case ParamTypes.String:
                case ParamTypes.StringEnum:
                case ParamTypes.StringEnumSerie:
                case ParamTypes.Time:
                case ParamTypes.Int:
                case ParamTypes.StringSerie:
                case ParamTypes.IntSplitted:
                case ParamTypes.Range:
                case ParamTypes.ValueRule:
                    pageName = "Views/ParamsViews/ParamDefaultEditorView.xaml";
                    break;
                default:
                    // Reads a public instance field whose name matches exactly. If PageNames has
                    // no such field, GetField returns null and the GetValue call throws.
                    pageName = pageNames.GetType().GetField(name).GetValue(pageNames).ToString();
                    break;
            }
            var model = new ParamModel { Parameter = paramClone, IsModificationsAllowed = isModificationsAllowed };
            // Resumes after the page finishes. The page signals cancel by setting model.Parameter
            // to null.
            await navigationService.AwaitableNavigate(pageName, model, Key);
            if (model.Parameter == null)
            { 
                ParameterHasChanged = false;
                return; 
            }
            // Set to true whenever the page returns a parameter, whether or not any value actually
            // differs.
            ParameterHasChanged = true;            
            param.AssignParamValues(paramClone);
            // Clears the model's reference to the clone after its values have been copied back.
            model.Parameter = null;
        }
    }
}
