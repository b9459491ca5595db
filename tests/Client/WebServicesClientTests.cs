using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using Xunit;
using ClientServer = Evvanor.VR.WebServicesClient.Server;
using Entities = Evvanor.VR.Entities;

namespace Evvanor.Tests.Client
{
    public class WebServicesClientTests
    {
        [Fact]
        public void A_duration_parameter_is_read_from_its_xml_and_written_back()
        {
            var param = BaseParam.CreateParamInstance(new XElement("Duration", 90), null);

            var duration = Assert.IsType<ParamDuration>(param);
            Assert.Equal(90, duration.DurationInSeconds);
            Assert.Equal("<Duration>90</Duration>", duration.Serialize().ToString(SaveOptions.DisableFormatting));
        }

        [Fact]
        public void A_treadmill_speed_with_a_fraction_is_read_back_from_its_xml()
        {
            var param = BaseParam.CreateParamInstance(new ParamTreadmillSpeed { ValueKmh = 5.5 }.Serialize(), null);

            Assert.Equal(5.5, Assert.IsType<ParamTreadmillSpeed>(param).ValueKmh);
        }

        [Fact]
        public void A_hand_force_range_is_shown_in_newtons_for_either_hand()
        {
            InstanceFactory.RegisterInstance(XDocument.Parse("<TherapeuticTasks><TherapeuticTask id=\"5\"><ControlModes /></TherapeuticTask></TherapeuticTasks>"),
                InstanceFactoryElements.TherapeuticTasks.ToString());
            Func<ClientServer.HardwareType, string> unit = hardware => new ParamForceRange
            {
                Parent = new ClientServer.TherapeuticTask(XElement.Parse("<statistics ControlModeId=\"1\"><parameters Level=\"1\" /></statistics>"), hardware, 5, Guid.Empty)
            }.Unit;

            Assert.Equal("N", unit(ClientServer.HardwareType.ManualexProForce_FlexionExtension_Left));
            Assert.Equal("N", unit(ClientServer.HardwareType.ManualexProForce_FlexionExtension_Right));
            Assert.Equal("Nm", unit(ClientServer.HardwareType.VectisForce_Right));
        }

        [Fact]
        public void The_client_session_info_crosses_the_wire_into_the_server_twin()
        {
            var sent = new ClientServer.SessionInfo(ClientServer.UserType.Therapist, "therapist@1", "admin1", "token", 7, "extra");

            var received = RoundTrip<ClientServer.SessionInfo, Entities.SessionInfo>(sent);

            Assert.Equal(Entities.UserType.Therapist, received.Type);
            Assert.Equal("therapist@1", received.UserId);
            Assert.Equal("token", received.SessionToken);
            Assert.Equal(7, received.ProtocolVer);
            Assert.Equal("extra", received.AdditionalSessionInfo);
        }

        [Fact]
        public void A_workout_template_from_the_server_is_read_into_segments_and_tasks_by_the_client()
        {
            var template = new Entities.WorkoutTemplate(12,
                "<WorkoutTemplate Name=\"Legs\" Description=\"\"><workoutSegment HardwareType=\"KinectOne\" Duration=\"5\" Id=\"ee2cb951-5258-4f7c-8a64-69ca85dcf7e1\" Type=\"Evaluation\" /></WorkoutTemplate>");

            var received = RoundTrip<Entities.WorkoutTemplate, ClientServer.WorkoutTemplate>(template);

            Assert.Equal(12, received.Id);
            Assert.Equal("Legs", received.Name);
            var segment = Assert.Single(received.Segments);
            Assert.Equal(ClientServer.WorkoutSegment.SegmentTypes.Evaluation, segment.Type);
            Assert.Equal(ClientServer.HardwareType.KinectOne, segment.DeviceRequired.Id);
            Assert.Equal(5, segment.Duration);
            Assert.NotEqual(Guid.Empty, received.RuntimeTemplateGuid);
            Assert.True(received.IsAvailable);
        }

        [Fact]
        public void A_patient_sent_to_the_server_keeps_its_data_on_the_client()
        {
            var patient = new ClientServer.Patient { ID = "patient1", FirstName = "Anna", LastName = "Novak", Email = "anna@example.org" };

            var received = RoundTrip<ClientServer.Patient, ClientServer.Patient>(patient);

            Assert.Equal(("Anna", "Novak", "anna@example.org"), (patient.FirstName, patient.LastName, patient.Email));
            Assert.Equal(("Anna", "Novak", "anna@example.org"), (received.FirstName, received.LastName, received.Email));
        }

        internal static TTo RoundTrip<TFrom, TTo>(TFrom value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(typeof(TFrom)).WriteObject(stream, value);
                stream.Position = 0;
                return (TTo)new DataContractSerializer(typeof(TTo)).ReadObject(stream);
            }
        }
    }
}
