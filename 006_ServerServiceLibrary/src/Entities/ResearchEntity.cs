/*
 * Maps a research study between the shared Research object and a row keyed by admin and an
 * eight-digit padded id. The row holds the name, the description and three XML strings for the
 * workout template, groups and executions.
 */
using Evvanor.VR.Entities;
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Xml.Linq;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class ResearchEntity : TableEntity
    {
        public ResearchEntity() : base()
        { }

        public ResearchEntity(string adminID, int researchID, string Name, string Description,
            string xWorkoutTemplate, string xGroups, string xExecutions)
            : base(adminID, string.Format("research_{0:00000000}", researchID))
        {
            ID = researchID;
            this.Name = Name;
            this.Description = Description;
            this.xWorkoutTemplate = xWorkoutTemplate;
            this.xGroups = xGroups;
            this.xExecutions = xExecutions;
            // New studies always start unarchived.
            this.IsArchived = false;
        }

        /// <summary>
        /// Copies data fields only; the row key keeps the id it was built with even if research.ID
        /// differs.
        /// </summary>
        public void AssignProperties(Research research)
        {
            ID = research.ID;
            Name = research.Name;
            Description = research.Description;
            xWorkoutTemplate = research.xWorkoutTemplate;
            xGroups = research.xGroups;
            xExecutions = research.xExecutions;
            IsArchived = research.IsArchived;
        }

        public Research ConvertToResearch()
        {
            return new Research(ID, Name, Description, xWorkoutTemplate, xGroups, xExecutions, IsArchived);
        }

        public long ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// xml string of Plan
        /// </summary>
        public string xWorkoutTemplate { get; set; }
        /// <summary>
        /// xml string of Groups
        /// </summary>
        public string xGroups { get; set; }
        /// <summary>
        /// xml string of Executions
        /// </summary>
        public string xExecutions { get; set; }

        public bool IsArchived { get; set; }

        /// <summary>
        /// Parses the template on every read and is true whenever the root has an IsDementia
        /// attribute, whatever its value. IgnoreProperty keeps it out of storage, and a malformed
        /// template makes the parse throw.
        /// </summary>
        [IgnoreProperty]
        public bool IsDementia { get { return XElement.Parse(this.xWorkoutTemplate).Attribute("IsDementia") != null; } }
    }
}
