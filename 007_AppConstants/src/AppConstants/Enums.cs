/*
 * Declares three legal document kinds, numbered 0–2 by order.
 */
namespace Evvanor.VR.Shared
{
    public enum LegalDocumentTypes { PatientGDPRInformation, TherapistGDPRInformation, AdminGDPRInformation };
}
