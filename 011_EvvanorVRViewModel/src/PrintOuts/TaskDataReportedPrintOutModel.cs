/*
 * Base class for printouts of a single therapeutic task. It exposes the task factory, device, task
 * name and execution date as read-only properties, and subclasses fill the protected fields.
 */
using System;
using Evvanor.VR.ViewModel.Helpers;

namespace Evvanor.VR.ViewModel
{
    public abstract class TaskDataReportedPrintOutModel : PatientDataReportedPrintOutModel
    {

        protected TherapeuticTaskFactory _therapeuticTaskFactory;
        protected String _device;
        protected String _therapeuticTaskName;
        /// <summary>
        /// If it is never assigned, ExecutionDate returns DateTime.MinValue, which is the default
        /// for DateTime.
        /// </summary>
        protected DateTime _executionDate;

        public TherapeuticTaskFactory TherapeuticTaskFactory
        {
            get { return _therapeuticTaskFactory; }
        }

        public String Device
        {
            get { return _device; }
        }

        public String TherapeuticTaskName
        {
            get { return _therapeuticTaskName; }
        }

        public DateTime ExecutionDate
        {
            get { return _executionDate; }
        }


    }
}
