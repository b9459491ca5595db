/*
 * Carries the research chosen in a selector as a single settable property.
 */
using Evvanor.VR.WebServicesClient.Server;

public class ResearchSelectorModel
{
    public Research SelectedResearch { get; set; }
}
