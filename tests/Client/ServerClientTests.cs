using System.Collections.Generic;
using System.ServiceModel;
using Evvanor.Common;
using Evvanor.Tests.Service;
using Evvanor.VR.OfflineServerLibrary;
using Evvanor.VR.ServerServiceLibrary.Entities;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;
using Entities = Evvanor.VR.Entities;

namespace Evvanor.Tests.Client
{
    /// <summary>
    /// The project's own ServerClient, made from the client settings (endpoint "WSHttpBinding_IServer" of
    /// 008 WebServicesClient.Client.config), against the offline server hosted as the service hosts it.
    /// </summary>
    public class ServerClientTests : HostedServerTestBase
    {
        /// <summary>
        /// The session the therapist's client sends: the therapist logged in from just behind the Sentinel check.
        /// </summary>
        private SessionInfo ClientSession(string sessionToken)
        {
            return new SessionInfo(UserType.Therapist, Therapist.ID, Therapist.AdminID, sessionToken, VRConsts.ProtocolVersion, "");
        }

        [Fact]
        public void A_therapist_creates_a_patient_and_reads_it_back_the_guarded_reads_are_refused_without_the_key()
        {
            var client = new ServerClient("WSHttpBinding_IServer");
            var refusal = Assert.ThrowsAny<FaultException>(() => client.LoginTherapist(TherapistId, TherapistPassword));
            Assert.Equal(Entities.EvvanorExceptionType.BadVersion, Entities.EvvanorException.GetEvvanorExceptionTypeFromFaultException(refusal));

            var session = ClientSession(Therapist.SessionToken);
            var patient = new Patient { ID = "patient1", FirstName = "Jana", LastName = "Novakova", ExtId = "EXT-7", Email = "jana@example.org", BodyHeight = 170 };
            client.CreatePatient(patient.SerializeToString(), patient.ID, AdminId, TherapistId, TherapistId, session);

            var light = client.GetPatientLight(AdminId, patient.ID, session);
            Assert.Equal("Jana", light.FirstName);
            Assert.Equal("EXT-7", light.ExtId);
            Assert.Equal(TherapistId, light.AssignedTherapistId);

            // The patient and the list of PatientLight are guarded by the key: refused over the wire (under Mono the fault
            // arrives without its code; the server's error log names the refusal), read from just behind and carried
            // into the client's Patient as the wire carries it.
            Assert.ThrowsAny<FaultException>(() => client.GetPatient(patient.ID, AdminId, session));
            Assert.ThrowsAny<FaultException>(() => client.GetPatientLights(AdminId, TherapistId, false, session));
            Assert.Equal("GetPatient,GetPatientLights", Scalar("SELECT group_concat(Method) FROM Errors WHERE ErrorMessage LIKE '%NotPresent%'"));
            client.Close();

            var stored = WebServicesClientTests.RoundTrip<Entities.Patient, Patient>(Server.getPatient(patient.ID));
            Assert.Equal(("Jana", "Novakova", "jana@example.org", 170), (stored.FirstName, stored.LastName, stored.Email, stored.BodyHeight));
            var lights = Server.getPatientLights(false, TherapistId);
            Assert.Equal(patient.ID, Assert.Single(lights).ID);
        }

        [Fact]
        public void A_therapist_commits_a_workout_template_and_reads_it_back_a_bad_session_is_refused()
        {
            var client = new ServerClient("WSHttpBinding_IServer");
            var session = ClientSession(Therapist.SessionToken);
            var template = new WorkoutTemplate("<WorkoutTemplate Name=\"Legs\" Description=\"Squats\"><workoutSegment HardwareType=\"KinectOne\" Duration=\"5\" Id=\"ee2cb951-5258-4f7c-8a64-69ca85dcf7e1\" Type=\"Evaluation\" /></WorkoutTemplate>", null);

            var id = client.CommitWorkoutTemplate(template, AdminId, TherapistId, session);

            var read = client.GetWorkoutTemplate(id, AdminId, TherapistId, session);
            Assert.Equal(("Legs", "Squats"), (read.Name, read.Description));
            Assert.Equal(HardwareType.KinectOne, Assert.Single(read.Segments).DeviceRequired.Id);
            Assert.Contains(client.GetWorkoutTemplates(AdminId, TherapistId, session), t => t.Id == id && t.Name == "Legs");

            var refusal = Assert.ThrowsAny<FaultException>(() => client.GetWorkoutTemplates(AdminId, TherapistId, ClientSession("forged")));
            Assert.Equal(Entities.EvvanorExceptionType.WrongSessionInfo, Entities.EvvanorException.GetEvvanorExceptionTypeFromFaultException(refusal));
            client.Close();
        }
    }
}
