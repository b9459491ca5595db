using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.Tests.Server;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The patient report of the report screens over workouts a patient panel sent (results made by WorkoutResultsGenerator).
    /// The patient's results are read from just behind the Sentinel check of GetPatientResults and turned into report
    /// categories as TherapistService.GetReportCategories does; the report takes them as ReportCategoriesViewModel hands
    /// them to the patient report.
    /// </summary>
    public class ReportPatientTests : OfflineServerWorkoutTestBase
    {
        private static readonly DateTime FirstWorkout = DateTime.Today.AddDays(-10).AddHours(10);
        private static readonly DateTime SecondWorkout = DateTime.Today.AddDays(-3).AddHours(10);

        [Fact]
        public void A_report_over_two_workouts_counts_them_and_keeps_the_balance_values_sent_within_its_period()
        {
            double first = CommitWorkout(FirstWorkout, 90);
            double second = CommitWorkout(SecondWorkout, 60);

            var report = ReportOfThePatient();
            report.Update(DateTime.Today.AddDays(-30), DateTime.Today);
            Assert.Equal(2, report.NumberOfWorkouts);
            var category = Assert.Single(report.ReportPatientCategories);
            Assert.Equal(StatisticCategories.CAT_BAL_COP_ML, category.Type);
            var results = Assert.Single(category.Category.StatisticTypes);
            Assert.Equal(new[] { first, second }, results.GetAllScoreComponents().OrderBy(p => p.X).Select(p => p.Y));

            report.Update(DateTime.Today.AddDays(-5), DateTime.Today);
            Assert.Equal(1, report.NumberOfWorkouts);
            Assert.Equal(new[] { second }, report.ReportPatientCategories.Single().Category.StatisticTypes.Single().GetAllScoreComponents().Select(p => p.Y));
        }

        [Fact]
        public void The_report_of_a_patient_without_workouts_is_empty_and_a_period_ending_before_it_starts_is_refused()
        {
            var report = ReportOfThePatient();
            report.Update(DateTime.Today.AddDays(-30), DateTime.Today);

            Assert.Equal(0, report.NumberOfWorkouts);
            Assert.Empty(report.ReportPatientCategories);
            Assert.Throws<ArgumentException>(() => report.Update(DateTime.Today, DateTime.Today.AddDays(-1)));
        }

        private ReportPatientModel ReportOfThePatient()
        {
            var categories = TherapistServiceHelpers.CreateCompleteReportCategoriesList(new ObservableCollection<byte[]>(Server.getPatientResults(PatientId)), null);
            return new ReportPatientModel(PatientId, categories.Cast<IReportCategory>().ToList());
        }

        /// <summary>
        /// Plans a workout and commits what a patient panel sends when it is finished: one task with a value of the
        /// report's balance (centre of pressure) category, its samples left out. Returns the value the summary keeps.
        /// </summary>
        private double CommitWorkout(DateTime finished, int accuracy)
        {
            var started = finished.AddMinutes(-5);
            string at(int seconds) => started.AddSeconds(seconds).Ticks.ToString();
            var xResults = XElement.Parse(
                "<workout Id='1' TimeFinished='" + at(300) + "' AvgAccuracy='80'><workoutSegment HardwareType='KinectOne'>" +
                "<therapeuticTask TherapeuticTaskId='11' TimeStarted='" + at(0) + "'>" +
                "<statistics Config='cfg1' ControlModeId='2' TimeFinished='" + at(120) + "'><parameters Level='2' />" +
                "<statistic CategoryId='" + (int)StatisticCategories.CAT_BAL_COP_ML + "' Type='1' RepresentativeValue='45' ResourceId='cop1' />" +
                "</statistics></therapeuticTask></workoutSegment></workout>");
            var xTemplate = XElement.Parse("<WorkoutTemplate><workoutSegment Type='Main' HardwareType='KinectOne'>" +
                "<therapeuticTask TherapeuticTaskId='11' ControlModeId='2' Config='cfg1'><parameters Level='2' /></therapeuticTask></workoutSegment></WorkoutTemplate>");

            Assert.Equal(finished.Ticks, PlanWorkout(finished));
            var sent = WorkoutResultsGenerator.GenerateAsPatientPanel(xResults, xTemplate, finished, accuracy, AdminId, TherapistId, PatientId, "Jana", "Novakova", new List<Resource>());
            Assert.Equal("True", Server.CommitWorkoutResults(sent, VRConsts.ProtocolVersion).Value);

            var summary = CompressionUtility.Unzip(sent.Descendants("Summary").Single().Value);
            return (double)summary.Descendants("v").Single();
        }
    }
}
