using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Evvanor.VR.Entities;
using Evvanor.VR.Entities.Entities.Trade;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// The operations of IServer and IPatientPanelServer the offline server does not carry yet. Each group is
    /// to be replaced by its real code in a file of its own.
    /// </summary>
    public partial class OfflineServer
    {
        // Distributors, suppliers, producers and exclusivities
        public ObservableCollection<Distributor> GetDistributors(SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void CreateDistributor(Distributor d, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void UpdateDistributor(Distributor d, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void RemoveDistributor(Distributor d, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void CreateOrUpdateExclusivity(Exclusivity e, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public ObservableCollection<Supplier> GetSuppliers(SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void CreateSupplier(Supplier s, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void UpdateSupplier(Supplier s, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void RemoveSupplier(Supplier s, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void CommitProducer(Producer p, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        // Orders
        public ObservableCollection<Order> GetOrders(string vendorId, UserType vendorType, SessionInfo sessionInfo, string clientId = "", UserType clientType = UserType.User, OrderStatus status = OrderStatus.None)
        {
            throw new NotImplementedException("pending");
        }

        public ObservableCollection<Order> GetOrdersForSalesReport(string supplierId, DateTime from, DateTime to, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public Order GetOrder(string clientId, UserType clientType, string vendorId, UserType vendorType, long orderdID, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        // Documents
        public Document GetDocument(string patientID, DocumentId documentId, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void SaveDocument(string patientID, Document document, DocumentId documentId, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        // Modules, subscription and offline-server activation
        public string ActivateOfflineServer(string adminID, long hardwareID, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void DeactivateOfflineServer(long hardwareID, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public string GetLocalServerDataFile(string adminID, long hId)
        {
            throw new NotImplementedException("pending");
        }

        public Admin GetAdminThatUsesGivenSentinel(long hardwareID, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void RemoveModuleFromSubscription(string moduleId, bool isDemo, string globalId, string adminId, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void ReturnDeletedModulesToDistributor(string adminId, string xSubscription, long sentinelHardwareId)
        {
            throw new NotImplementedException("pending");
        }

        public void ReturnAllAwaitingDeletedModules(string adminID, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public ObservableCollection<Giveback> GetReturnsOfProductsToDistributor(string distributorId, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        // Zoho billing
        public string GetAdminZOHOSubscription(string adminId, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public string GetAvailableZOHOAddons(SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public string GetZOHOCreditCardUpdateURL(string adminId, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public string GetZOHOCreateSubscriptionURL(string adminId, Dictionary<string, int> products, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public string UpdateZOHOSubscription(string adminId, Dictionary<string, int> products, string cardId, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public string GetZOHOCustomer(string adminId, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public string DeleteZOHOCreditCard(string customerId, string cardId, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        // Face recognition
        public XElement LoginPatientByFaceRecognitionFromOnlineInstance(string image, string adminID, int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        public XElement IdentifyPersonByFaceRecognition(string image, string adminID, int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        public XElement UpdateFaceFromOnlineInstance(string image, string patientID, string adminID, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public XElement UpdateFaceFromOfflineInstance(string image, Guid personID, string adminID, int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        public XElement CreateFaceRecognitionPersonFromOfflineInstance(string image, string patientID, string adminID, int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        public XElement GetPatientFaceRecognitionID(string patientID, string adminID, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        // Simple trial, tracker, analytics and pronunciation
        public XElement GetSimpleTrialInfo(string computerHardwareId, int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        public XElement CommitSimpleTrialWorkout(string computerHardwareId, string workoutTemplateName, int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        public XElement CommitSimpleTrialWorkoutResults(string computerHardwareId, long timePlanned, int completeness, int avgAccuracy, int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        public string CommitWorkoutResultsByTracker(string patientID, string xWorkout, string xResults, int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        public void SendWorkoutAnalytics(ObservableCollection<WorkoutAnalytics> analytics)
        {
            throw new NotImplementedException("pending");
        }

        public XElement GetPronunciationAssessment(string wavData, string referenceText, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }
    }
}
