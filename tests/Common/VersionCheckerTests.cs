using Evvanor.Common.Utility;
using Xunit;

namespace Evvanor.Tests.Common
{
    public class VersionCheckerTests
    {
        [Theory]
        [InlineData("2019.3.9", true)]
        [InlineData("2020.1.1", true)]
        [InlineData("2020.1.2", false)]
        [InlineData("2021.0.0", false)]
        [InlineData("?.?.?", false)]
        [InlineData("not-a-tag", false)]
        public void ClientsBeforeTheEncryptionTagAreOlder(string tag, bool older)
        {
            Assert.Equal(older, VersionChecker.IsClientOlderThanPatientEncryption(tag));
        }
    }
}
