namespace Evvanor.VR.Entities
{
    public static class VRConsts
    {
        /// <summary>
        /// Version of the protocol between the clients and the server; both sides must have the same.
        /// </summary>
        public const int ProtocolVersion = 1;
    }
}
