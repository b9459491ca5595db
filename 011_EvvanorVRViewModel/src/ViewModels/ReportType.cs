/*
 * Report kinds passed to print-outs; None is used for the plain login print-out.
 */
namespace Evvanor.VR.ViewModel.ViewModels
{
    public enum ReportType
    {
        None,
        MultiTest,
        CustomToneEvaluation,
        Multitest,
        Steptest,
    }
}
