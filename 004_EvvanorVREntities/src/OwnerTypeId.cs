namespace Evvanor.VR.Entities
{
    /// <summary>
    /// Owner of a training plan or workout template, as stored in the OwnerTypeID column
    /// (1 = therapist, 2 = administrator, 3 = the rest).
    /// </summary>
    public enum OwnerTypeId
    {
        Therapist = 1,
        Admin = 2,
        AssignedTherapist = 3,
    }
}
