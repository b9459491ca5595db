/*
 * Keeps a list of task ids stored as an XML string: a root element holding one child element per
 * id. Each public method parses the stored string into a List<long> with ParseFromDatabase,
 * changes that list in memory, and writes it back with SerializeToDatabase. Callers pass in the
 * stored value and store whatever string comes back. The adding methods skip ids already in the
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.Common.Utility
{
    public class ActiveTherapistTasks
    {
        public class DatabaseHelpers
        {
            public const string RootNode = "activeTherapistTaskIds";
            public const string ElementNode = "id";

            /// <summary>
            /// Used to set initial value of the ActiveTherapistTasks field of taskManagementStats in database.
            /// </summary>
            public static string GetInitialValue()
            {
                return new XElement(RootNode).ToString();
            }

            /// <summary>
            /// Removals run before additions, so an id in both lists ends up present; for example,
            /// stored {1,2} with remove [2] and add [2,3] gives {1,2,3}.
            /// </summary>
            public static string UpdateList(string xActiveTherapistTasks, List<long> tasksToAdd = null, List<long> tasksToRemove = null)
            {
                var tasks = ParseFromDatabase(xActiveTherapistTasks);

                if (tasksToRemove != null)
                {
                    foreach (var id in tasksToRemove)
                    {
                        // List.Remove drops only the first match and does nothing when the id is
                        // absent.
                        tasks.Remove(id);
                    }
                }

                if (tasksToAdd != null)
                {
                    foreach (var id in tasksToAdd)
                    {
                        if (tasks.Contains(id))
                            continue;

                        tasks.Add(id);
                    }
                }

                return SerializeToDatabase(tasks);
            }

            public static string AddTasksToList(string xActiveTherapistTasks, List<long> newTaskIds)
            {
                var tasks = ParseFromDatabase(xActiveTherapistTasks);

                // newTaskIds must not be null. Each check sees ids added earlier in this loop, so
                // repeats within newTaskIds are added once.
                foreach(var newTaskId in newTaskIds)
                {
                    if (tasks.All(t => t != newTaskId))
                        tasks.Add(newTaskId);
                }

                return SerializeToDatabase(tasks);
            }

            public static string AddTaskToList(string xActiveTherapistTasks, long newTaskId)
            {
                var tasks = ParseFromDatabase(xActiveTherapistTasks);

                // When the id is already there, the input string is returned as given rather than
                // re-serialized.
                if (tasks.Any(t => t == newTaskId))
                    return xActiveTherapistTasks;

                tasks.Add(newTaskId);

                return SerializeToDatabase(tasks);
            }

            public static string RemoveTasksFromList(string xActiveTherapistTasks, List<long> taskIds)
            {
                var tasks = ParseFromDatabase(xActiveTherapistTasks);

                foreach (var taskId in taskIds)
                {
                    tasks.Remove(taskId);
                }

                return SerializeToDatabase(tasks);
            }

            public static string RemoveTaskFromList(string xActiveTherapistTasks, long taskId)
            {
                var tasks = ParseFromDatabase(xActiveTherapistTasks);
                 
                // When the id is absent, the input is returned unchanged, which may be null or
                // empty.
                if (tasks.All(t => t != taskId))
                    return xActiveTherapistTasks;

                tasks.Remove(taskId);

                return SerializeToDatabase(tasks);
            }

            public static List<long> ParseFromDatabase(string activeTherapistTasks)
            {
                XElement xActiveTherapistTasks;
                // A null or empty value counts as an empty list. Any other text must be
                // well-formed XML or XElement.Parse throws, and the root's name is not checked.
                if (string.IsNullOrEmpty(activeTherapistTasks))
                {
                    xActiveTherapistTasks = new XElement(RootNode);
                }
                else
                {
                    xActiveTherapistTasks = XElement.Parse(activeTherapistTasks);
                }
                return ExtractTasks(xActiveTherapistTasks);
            }

            public static string SerializeToDatabase(IEnumerable<long> activeTherapistTasks)
            {
                // Ids are written in list order, each as its own child element.
                return new XElement(RootNode, activeTherapistTasks.Select(id => new XElement(ElementNode, id))).ToString();
            }

            private static List<long> ExtractTasks(XElement xActiveTherapistTasks)
            {
                // Only direct children with the element name are read; a child whose text is not a
                // whole number makes the long cast throw.
                return xActiveTherapistTasks.Elements(ElementNode).Select(id => (long)id).ToList();
            }
        }
    }
}
