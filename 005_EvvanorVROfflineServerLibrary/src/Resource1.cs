using System.IO;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// The producer's built-in workout templates and modules database (XML), embedded in this assembly from the
    /// Resources folder, one file per name.
    /// </summary>
    public static class Resource1
    {
        public static string workoutTemplate_global_01 => Read(nameof(workoutTemplate_global_01));
        public static string workoutTemplate_global_02 => Read(nameof(workoutTemplate_global_02));
        public static string workoutTemplate_global_03 => Read(nameof(workoutTemplate_global_03));
        public static string workoutTemplate_global_04 => Read(nameof(workoutTemplate_global_04));
        public static string workoutTemplate_global_05 => Read(nameof(workoutTemplate_global_05));
        public static string workoutTemplate_global_06 => Read(nameof(workoutTemplate_global_06));
        public static string workoutTemplate_global_07 => Read(nameof(workoutTemplate_global_07));
        public static string workoutTemplate_global_08 => Read(nameof(workoutTemplate_global_08));
        public static string workoutTemplate_global_09 => Read(nameof(workoutTemplate_global_09));
        public static string modulesDatabase => Read(nameof(modulesDatabase));

        private static string Read(string name)
        {
            using (var stream = typeof(Resource1).Assembly.GetManifestResourceStream("Evvanor.VR.OfflineServerLibrary.Resources." + name + ".xml"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
