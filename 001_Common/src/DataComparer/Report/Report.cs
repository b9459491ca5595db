/*
 * Builds a tree of titled reports whose lines carry a status, so nested comparison results can be
 * read as one flat list. Each report starts with its title as a neutral first line. Add attaches a
 * child and keeps Parent and Children consistent, while Components, IsFailed and the cancel method
 * work over the report and all its descendants.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.Common.DataComparer
{
    public class Report
    {
        public List<Report> Children { get; set; } = new List<Report>();
        private List<ReportComponent> _components = new List<ReportComponent>();
        private string _title;

        public Report(string title)
        {
            _title = title;
            _components.Add(new ReportComponent(title));
        }
        /// <summary>
        /// Titles chain up through the parents, so C under B under A reads "A: B: C".
        /// </summary>
        public string Title => Parent == null
                ? _title
                : $"{Parent.Title}: {_title}";

        public Report Parent { get; set; }

        /// <summary>
        /// Only Failed counts; CanceledFailed and FailedDetails lines do not make the report fail.
        /// </summary>
        public bool IsFailed => Components.Any(l => l.Status == ReportComponentStatus.Failed);

        public List<ReportComponent> Components
        {
            // Recursion puts this report's lines first, then each child's lines depth-first. When
            // there are children the result is a new list, so adding to it is lost, but the
            // component objects are shared, so status changes stick.
            get => !Children.Any() ? _components : _components.Concat(Children.SelectMany(ch => ch.Components)).ToList();
            // The setter replaces only this report's own lines, not those of its children.
            set => _components = value;
        }

        public void AddFailedLine(string line) => _components.Add(new ReportComponent(line, ReportComponentStatus.Failed ));

        public void AddLine(string line) => _components.Add(new ReportComponent(line));
        public void AddLine(string line, bool isOk) => _components.Add(new ReportComponent(line, isOk ? ReportComponentStatus.OK : ReportComponentStatus.Failed));
        public void AddLine(string line, ReportComponentStatus status) => _components.Add(new ReportComponent(line, status));

        /// <summary>
        /// Because Components includes descendants, failed lines in child reports are downgraded
        /// too.
        /// </summary>
        public void CancelPreviousFailedStatusesInComponents()
        {
            foreach (var component in Components)
            {
                if (component.Status == ReportComponentStatus.Failed)
                {
                    component.Status = ReportComponentStatus.CanceledFailed;
                }
            }
        }

        /// <summary>
        /// A null report is ignored. A report is first detached from its old parent, and the call
        /// throws if that parent does not list it. Re-adding an existing child moves it to the end.
        /// </summary>
        public void Add(Report report)
        {
            if (report == null)
            {
                return;
            }

            if (report.Parent != null)
            {
                if (!report.Parent.Children.Remove(report))
                {
                    throw new ArgumentException("report should be in children lists of its parent!");
                }

                report.Parent = null;
            }

            report.Parent = this;
            Children.Add(report);
        }

        public class ReportComponent
        {
            public ReportComponent(string description, ReportComponentStatus status = ReportComponentStatus.None)
            {
                Description = description;
                Status = status;
            }

            public string Description { get; set; }
            public ReportComponentStatus Status { get; set; }
        }
    }
}
