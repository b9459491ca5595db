/*
 * Exposes one string constant, Tag.Name, for other code to read.
 */
namespace Evvanor.Common.Utility
{
    public class Tag
    {
        public const string Name = "2025.1";
    }
}
