using System;

namespace Evvanor.Common.Utility.DataGeneration
{
    /// <summary>
    /// Generates sample personal data (names) for the screens' design-time data.
    /// </summary>
    public class DataGenerator
    {
        private static readonly string[] FirstNames = { "John", "Mary", "Peter", "Anna", "Michael", "Eva", "Thomas", "Julia", "Adam", "Laura" };
        private static readonly string[] LastNames = { "Smith", "Novak", "Parker", "Jordan", "Miller", "Brown", "Wilson", "Taylor", "Clark", "Lewis" };

        private readonly Random random = new Random();

        public string GetFirstName()
        {
            return FirstNames[random.Next(FirstNames.Length)];
        }

        public string GetLastName()
        {
            return LastNames[random.Next(LastNames.Length)];
        }
    }
}
