/*
 * Carries an edited name and description, plus a flag for a cancelled edit.
 */
namespace Evvanor.VR.ViewModel.Models
{
    public class TemplateNameChangeModel
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public bool CanceledEdit { get; set; }
    }
}
