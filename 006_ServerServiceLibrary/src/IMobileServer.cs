/*
 * Declares the WCF service contract for mobile clients, with operations for fetching mobile data
 * by protocol version, checking a session, assigning a patient's sock info, logging in a patient
 * smartphone, and reporting errors.
 */
using System;
using System.ServiceModel;
using Evvanor.VR.Entities;
using Evvanor.VR.ServerServiceLibrary.Common;
using System.Security.Cryptography;
using Evvanor.Common;

namespace Evvanor.VR.ServerServiceLibrary
{
    [ServiceContract]
    public interface IMobileServer
    {
        [OperationContract]
        string GetDataForMobile(int protocolVersion);

        [OperationContract]
        bool CheckSession(SessionInfo sessionInfo);

        [OperationContract]
        void AssignPatientSockInfo(string sockInfo, SessionInfo sessionInfo);

        [OperationContract]
        Patient LoginPatientSmartphone(string login, string password, int protocolVersion);

        [OperationContract]
        void LogError(String title, string body);

    }
}
