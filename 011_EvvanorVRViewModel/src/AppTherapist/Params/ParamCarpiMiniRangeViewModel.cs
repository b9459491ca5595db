/*
 * View model for editing a CarpiMiniRange parameter. ParamViewModel holds the ParamModel, and this
 * type adds a design-time sample and passes the IViewModel navigation hooks on to the base
 * implementations.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamCarpiMiniRangeViewModel : ParamViewModel, IViewModel
    {
        #region Fake
        /// <summary>
        /// Builds a sample with a protected range of -30 to 30 on X and -45 to 45 on Y. Each range
        /// takes the parameter's own unit, and editing is allowed.
        /// </summary>
        public static ParamCarpiMiniRangeViewModel Fake()
        {
            var param = new ParamCarpiMiniRange()
            {
                Parent = null,
            };
            param.ProtectedRangeX.Min = -30;
            param.ProtectedRangeX.Max = 30;
            param.ProtectedRangeX.Unit = param.Unit;
            param.ProtectedRangeY.Min = -45;
            param.ProtectedRangeY.Max = 45;
            param.ProtectedRangeY.Unit = param.Unit;

            return new ParamCarpiMiniRangeViewModel()
            {
                Model = new ParamModel()
                {
                    IsModificationsAllowed = true,
                    Parameter = param
                },
            };
        }
        #endregion

        public ParamCarpiMiniRangeViewModel()
        {
            RegisterMe(this);
        }

        private ParamCarpiMiniRange Param => Model.Parameter as ParamCarpiMiniRange;

        void IViewModel.OnNavigatedBack()
        {
            OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key => Key;
    }
}
