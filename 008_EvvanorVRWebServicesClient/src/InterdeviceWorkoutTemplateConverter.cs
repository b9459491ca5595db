using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.WebServicesClient
{
    /// <summary>
    /// This class encodes the rules on how to change the HW devices to maximize workouts compatibility with hardware
    /// Current philosophy: only camera devices, no legacy camera
    /// </summary>
    public class InterdeviceWorkoutTemplateConverter
    {
        private static readonly ReadOnlyCollection<HardwareType> LegacyCameras = new List<HardwareType>() { HardwareType.Kinect4A }.AsReadOnly();

        /// <summary>
        /// Swaps legacy pose cameras to WebcamPose and LeapMotion to WebcamHand
        /// Custom converter by new camera standards
        /// </summary>
        /// <param name="workoutTemplate"></param>
        /// <param name="ppi"></param>
        /// <returns></returns>
        public static WorkoutTemplate GetWorkoutTemplateConvertedToSupercamera(WorkoutTemplate workoutTemplate, PatientPanelInstance ppi)
        {
            // if there are legacy cameras in templates, attempt conversion to WebcamPose
            WorkoutTemplate newTemplate = new WorkoutTemplate(workoutTemplate.Serialize(), workoutTemplate.Parent);

            // Both lists are built before any device is changed, so the filters see the original
            // devices.
            var legacyPoseSegments = newTemplate.Segments.Where(s => LegacyCameras.Contains(s.DeviceRequired.Id)).ToList();
            var handSegments = newTemplate.Segments.Where(s => s.DeviceRequired.Id == HardwareType.LeapMotion).ToList();
            // Only these converted segments are filtered and checked below; other segments keep
            // their devices and tasks.
            var allCamSegments = legacyPoseSegments.Concat(handSegments).ToList();

            if (!allCamSegments.Any()) return null; // nothing to convert

            legacyPoseSegments.ForEach(s => s.ChangeDevice(HardwareType.WebcamPose)); // cast legacy pose to webcam pose
            handSegments.ForEach(s => s.ChangeDevice(HardwareType.WebcamHand));

            // now we attempt to retarget tasks to compatible sets

            allCamSegments.ForEach(s =>
                s.Tasks.RemoveAll(t =>
                {
                    var task = TherapeuticTasksDatabaseHelper.GetTherapeuticTask(t.Id);

                    bool hasHardware = TherapeuticTasksDatabaseHelper.GetHardwareFromTask(
                        task, t.ControlModeId, t.HardwareType.ToString()) != null; // hardware found in database

                    // With no ppi every task fails this check, so each camera segment ends empty
                    // and null is returned.
                    bool canRunLocally = ppi != null && ppi.CanRun(t.Id, t.HardwareType); // hardware locally available

                    return !(t.IsCompatibleWithDatabase() && hasHardware && canRunLocally); // task is kept only if all checks pass
                }));

            // a set is empty, this template cannot be converted because that set has no task that can be run with this converter
            if (allCamSegments.Any(s => !s.Tasks.Any())) return null;

            return newTemplate; // something was converted and is compatible (at least partially), must be run 
        }
    }
}
