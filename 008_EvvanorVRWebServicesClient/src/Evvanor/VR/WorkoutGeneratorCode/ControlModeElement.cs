/*
 * Bundles one control mode with the tasks it can pair with, its series and occurrence indexes, and
 * the generator whose target difficulties it is measured against. Importance turns these into a
 * single number.
 */
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.Generic;
namespace Evvanor.VR.WorkoutGeneratorCode
{
    public class ControlModeElement
    {
        public ControlModeElement(WorkoutGenerator parent, ControlMode controlMode, List<TherapeuticTaskElement> compatibleTasks, int indexOfSerie, int indexOfOccurance)
        {
            this.ControlMode = controlMode;
            this.IndexOfOccurance = indexOfOccurance;
            this.CompatibleTasks = compatibleTasks;
            this.IndexOfSerie = indexOfSerie;
            this.Parent = parent;
        }

        public ControlMode ControlMode { get; }
        public int IndexOfOccurance { get; }
        public List<TherapeuticTaskElement> CompatibleTasks { get; }
        public int IndexOfSerie { get; }

        public WorkoutGenerator Parent { get;}

        public int Importance {
            get {
                int newImportance = 0;

                if(ControlMode.Difficulty > Parent.TargetPhysicalDifficultyForWorkout
                    || ControlMode.CognitiveDifficulty > Parent.TargetCognitiveDifficultyForWorkout)
                {
                    newImportance = 200;
                }

                // The sum is 100 per occurrence index, plus the mode's friendliness, plus 200 when
                // either of its difficulties exceeds the workout target, minus 70 when GroupId is
                // set. For example, occurrence 2, friendliness 30, over target and grouped gives
                // 200 + 30 + 200 - 70 = 360.
                return (IndexOfOccurance * 100) + ControlMode.FriendlinessWithTTAndDevice + newImportance - (string.IsNullOrEmpty(ControlMode.GroupId) ? 0 : 70);
            }
        }

        public override string ToString()
        {
            return string.Format("CM: {0} | Occurance: {1} | Serie: {2} | Variant: {3} | Difficulty: {4} | CogDiff: {5}", ControlMode.Id, IndexOfOccurance, IndexOfSerie, ControlMode.Variant, ControlMode.Difficulty, ControlMode.CognitiveDifficulty);
        }
    }
}
