using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.Tests.Business;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xunit;

namespace Evvanor.Tests.Client
{
    public class ReportCategoryTests
    {
        private static readonly DateTime ThreeWeeksAgo = DateTime.Today.AddDays(-21);
        private static readonly DateTime OneWeekAgo = DateTime.Today.AddDays(-7);

        [Fact]
        public void Workout_summaries_become_a_category_with_weekly_results_per_configuration_and_their_trend()
        {
            // newest first, as the server lists a patient's results
            var categories = ReportCategory.CreateReportCategories(new ObservableCollection<byte[]>
            {
                Summary(2, OneWeekAgo, 50), Summary(1, ThreeWeeksAgo, 40)
            });

            var category = Assert.Single(categories);
            Assert.Equal(StatisticCategories.CAT_TT_PTS, category.Type);
            var statisticType = Assert.Single(category.StatisticTypes);
            Assert.Equal(new[] { StaticHelpers.GetWeekStartDate(StaticHelpers.GetWeekNumber(ThreeWeeksAgo.Ticks)), StaticHelpers.GetWeekStartDate(StaticHelpers.GetWeekNumber(OneWeekAgo.Ticks)) },
                statisticType.WeeklyReports.Select(w => w.StartDate));
            var config = Assert.Single(category.AllConfigs);
            Assert.Equal(12, config.TherapeuticTaskId);
            Assert.Equal(HardwareType.KinectOne, config.Device);
            Assert.Equal(2L, (long)statisticType.WeeklyReports.Last().ConfigResults.Single().ScoreComponents.Single().XAdditionalInfo.Attribute("workoutId"));
            Assert.Equal(25, statisticType.Trend, 6);
            Assert.Equal(25, category.TotalTrend, 6);
        }

        [Fact]
        public void A_copy_bound_to_a_period_keeps_only_the_results_and_note_days_inside_it()
        {
            var note = new Note { Text = "Knee hurts", DaysAssignedTo = new ObservableCollection<DateTime> { ThreeWeeksAgo, OneWeekAgo } };
            var category = ReportCategory.CreateReportCategories(new ObservableCollection<byte[]>
            {
                Summary(2, OneWeekAgo, 50), Summary(1, ThreeWeeksAgo, 40)
            }, new ObservableCollection<Note> { note }).Single();

            var copy = category.BoundCopyToPeriod(DateTime.Today.AddDays(-10), DateTime.Today);

            var values = copy.StatisticTypes.Single().WeeklyReports.SelectMany(w => w.ConfigResults).SelectMany(c => c.ScoreComponents);
            Assert.Equal(new double[] { 50 }, values.Select(v => v.Y));
            Assert.Equal(new[] { OneWeekAgo }, Assert.Single(copy.Notes).DaysAssignedTo);
            Assert.Single(copy.AllConfigs);
        }

        [Fact]
        public void A_note_read_back_from_the_string_the_server_keeps_is_the_note_written()
        {
            var note = new Note { Created = new DateTime(2024, 3, 1, 10, 0, 0), LastUpdate = new DateTime(2024, 3, 2), Text = "Walks <better>", AuthorFirstName = "Ann", AuthorLastName = "Lee",
                DaysAssignedTo = new ObservableCollection<DateTime> { new DateTime(2024, 3, 4) } };

            var read = Note.DeserializeNote(note.GetSerializedNote(UserType.Patient), UserType.Patient);

            Assert.Equal(note.Created, read.Created);
            Assert.Equal(note.LastUpdate, read.LastUpdate);
            Assert.Equal("Walks <better>", read.Text);
            Assert.Equal("Lee", read.AuthorLastName);
            Assert.Equal(note.DaysAssignedTo, read.DaysAssignedTo);
        }

        [Fact]
        public void The_detailed_chart_places_each_configuration_at_one_offset_in_every_week()
        {
            var category = ReportCategory.CreateReportCategories(new ObservableCollection<byte[]>
            {
                Summary(4, OneWeekAgo, 55, "ccccdddd"), Summary(3, OneWeekAgo, 50), Summary(2, ThreeWeeksAgo, 45, "ccccdddd"), Summary(1, ThreeWeeksAgo, 40)
            }).Single();
            InstanceFactory.RegisterInstance<IDialogService>(new TestDialogService());
            var screen = new ReportCategoryViewModel(null, InstanceFactory.GetInstance<IDialogService>(), null);

            screen.Initialize(new ReportCategoryModel(category, new Patient { ID = "p1" }));
            category.StatisticTypes.Single().IsSelected = true;
            screen.UpdateSelectedStatisticTypesCommand.Execute(null);

            var weekStarts = category.StatisticTypes.Single().WeeklyReports.Select(w => w.StartDate).ToList();
            var offsets = screen.PlotModel.Series.OfType<LineSeries>()
                .Select(s => s.Points.Select((p, i) => Math.Round((DateTimeAxis.ToDateTime(p.X) - weekStarts[i]).TotalDays, 6)).Distinct().Single()).ToList();
            Assert.Equal(2, offsets.Distinct().Count());
        }

        /// <summary>A workout's compressed results summary as the server keeps it: one value of statistic type 1 in the points category.</summary>
        private static byte[] Summary(long workoutId, DateTime time, double value, string config = "aaaabbbb")
        {
            return CompressionUtility.Zip(new XElement("Summary", new XAttribute("workoutId", workoutId),
                new XElement("CAT_" + (int)StatisticCategories.CAT_TT_PTS,
                    new XElement("ST_1",
                        new XElement("CFG_" + config, new XAttribute("ttId", 12), new XAttribute("cmId", 3), new XAttribute("lId", "lvl1"), new XAttribute("htId", "KinectOne"),
                            new XElement("v", new XAttribute("t", time.Ticks), value))))).ToString());
        }
    }
}
