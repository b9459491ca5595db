/*
 * Describes one control mode chosen for a therapeutic task. SetContent copies the task id and
 * hardware type from the parent task, then reads the control mode's XML entry and the task's
 * settings entry to fill the four direction flags and the upper/lower flags. Serialize stores only
 * the control mode id, so Initialize rebuilds every flag from the databases instead of from the
 * saved XML. Clone, AssignValues and IsEqual work only on the stored fields and never touch the
 * databases, so a clone keeps its flags even if the database entries change later. ImgPath is
 * computed from ControlModeId on each read.
 */
using System;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ControlModeInfo
    {
        /// <summary>
        /// Leaves every field at its default value; Clone uses this constructor and then fills the
        /// fields itself, with no database lookup.
        /// </summary>
        public ControlModeInfo()
        {
        }

        public ControlModeInfo(int controlModeId, TherapeuticTask parent)
        {
            SetContent(controlModeId, parent);
        }

        public string ImgPath => PathProvider.GetControlModeLogoPath(ControlModeId, Variants.v2);
        public int TherapeuticTaskId { get; private set; }
        public HardwareType HardwareType { get; private set; }
        public int ControlModeId { get; private set; }
        public bool IsHorizontal { get; private set; }
        public bool IsVertical { get; private set; }
        public bool IsHorizontalReversed { get; private set; }
        public bool IsVerticalReversed { get; private set; }

        public bool IsUpper { get; private set; }
        public bool IsLower { get; private set; }

        /// <summary>
        /// Order matters: ControlModeId must be set before AssignControlModeInfo, which looks the
        /// mode up by that id. parent must be non-null.
        /// </summary>
        public void SetContent(int controlModeId, TherapeuticTask parent)
        {
            TherapeuticTaskId = parent.Id;
            HardwareType = parent.HardwareType;
            ControlModeId = controlModeId;

            AssignControlModeInfo(parent);
        }

        /// <summary>
        /// Compares every stored field but not ImgPath, which follows from ControlModeId anyway;
        /// other must be non-null.
        /// </summary>
        public bool IsEqual(ControlModeInfo other)
        {
            return TherapeuticTaskId == other.TherapeuticTaskId
                   && HardwareType == other.HardwareType
                   && ControlModeId == other.ControlModeId
                   && IsHorizontal == other.IsHorizontal
                   && IsVertical == other.IsVertical
                   && IsHorizontalReversed == other.IsHorizontalReversed
                   && IsVerticalReversed == other.IsVerticalReversed
                   && IsLower == other.IsLower
                   && IsUpper == other.IsUpper
                ;
        }

        public ControlModeInfo Clone()
        {
            return new ControlModeInfo
            {
                TherapeuticTaskId = TherapeuticTaskId,
                HardwareType = HardwareType,
                ControlModeId = ControlModeId,
                IsHorizontal = IsHorizontal,
                IsVertical = IsVertical,
                IsHorizontalReversed = IsHorizontalReversed,
                IsVerticalReversed = IsVerticalReversed,
                IsUpper = IsUpper,
                IsLower = IsLower
            };
        }

        /// <summary>
        /// Copies all nine stored fields from other into this instance, without a database lookup.
        /// </summary>
        public void AssignValues(ControlModeInfo other)
        {
            TherapeuticTaskId = other.TherapeuticTaskId;
            HardwareType = other.HardwareType;
            ControlModeId = other.ControlModeId;
            IsHorizontal = other.IsHorizontal;
            IsVertical = other.IsVertical;
            IsHorizontalReversed = other.IsHorizontalReversed;
            IsVerticalReversed = other.IsVerticalReversed;
            IsUpper = other.IsUpper;
            IsLower = other.IsLower;
        }

        /// <summary>
        /// Shared by Serialize and Initialize; Initialize rejects any element whose name differs
        /// from it.
        /// </summary>
        public static string RootXElementName = "ControlMode";

        /// <summary>
        /// Needed for PresetPartAssignment as RootElement must match between Selected and Clipboard
        /// </summary>
        public XElement Serialize()
        {
            return new XElement(RootXElementName, ControlModeId);
        }

        /// <summary>
        /// Needed for PresetPartAssignment as RootElement must match between Selected and Clipboard
        /// </summary>
        public void Initialize(XElement xElement, TherapeuticTask parent)
        {
            if (xElement.Name != RootXElementName)
            {
                throw new ArgumentException();
            }
            // The explicit XElement-to-int cast parses the element's text and throws
            // FormatException when it is not an integer.
            var ct = (int)xElement;

            SetContent(ct, parent);
        }

        private void AssignControlModeInfo(TherapeuticTask parent)
        {
            XElement xCmElement = ControlModeDatabaseHelper.GetControlMode(ControlModeId);

            System.Collections.Generic.List<string> GetTags()
            {
                var tags = new System.Collections.Generic.List<string>();

                XElement xTags = xCmElement.Element("Tags");
                if (xTags == null)
                {
                    return tags;
                }

                foreach (XElement xTag in xTags.Elements())
                {
                    tags.Add(xTag.Name.LocalName);
                }

                return tags;
            }

            // The task's XML may name a settings entry for this control mode and device; with no
            // device on the task, the device id passed is null.
            string? cmSettingsId = TherapeuticTasksDatabaseHelper.GetCmSettingsIdFromTask(
                parent.xTT, ControlModeId, parent.Device?.Id.ToString());

            // When the task names no entry, the control mode's "default" settings are used.
            if (cmSettingsId == null)
            {
                cmSettingsId = "default";
            }

            XElement? xCmSettingsElement = ControlModeDatabaseHelper.GetControlModeSettings(xCmElement, cmSettingsId);
            // When no settings element is found, all six flags keep the values they already had:
            // false on a new instance, or the previous mode's values when SetContent is called
            // again.
            if (xCmSettingsElement != null)
            {
                // A missing attribute counts as false; a present one goes through the
                // XAttribute-to-bool cast, which throws FormatException on text it cannot read as
                // a boolean.
                IsHorizontal = xCmSettingsElement.Attribute("IsHorizontal") != null
                               && (bool)xCmSettingsElement.Attribute("IsHorizontal");

                IsHorizontalReversed = xCmSettingsElement.Attribute("IsHorizontalReversed") != null
                                       && (bool)xCmSettingsElement.Attribute("IsHorizontalReversed");

                IsVertical = xCmSettingsElement.Attribute("IsVertical") != null
                             && (bool)xCmSettingsElement.Attribute("IsVertical");

                IsVerticalReversed = xCmSettingsElement.Attribute("IsVerticalReversed") != null
                                     && (bool)xCmSettingsElement.Attribute("IsVerticalReversed");

                // Tag names are the local names of the child elements under "Tags"; an entry
                // without Tags yields an empty list.
                var tags = GetTags();
                IsUpper = ControlMode.CheckIsUpper(tags);
                IsLower = ControlMode.CheckIsLower(tags);
            }
        }
    }
}
