/*
 * Tree of player test categories; each has a name, subcategories, its own tests, and counts of
 * passed and total tests.
 */
using Evvanor.VR.ViewModel.Helpers.TestAutomation;
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel.Models
{
    public interface IPlayerTestCategory
    {
        string Name { get; }
        List<IPlayerTestCategory> Subcategories { get; }
        List<Test> Tests { get; }

        int PassedTestsAmount { get; }
        int AllTestsAmount { get; }
    }
}
