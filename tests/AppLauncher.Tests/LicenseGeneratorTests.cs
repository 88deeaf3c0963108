/*
 * Checks that key validation refuses a key one character short and a full-length key that fails
 * its checksum.
 */
using KeyGenerator;
using Xunit;

namespace AppLauncher.Tests
{
    public class LicenseGeneratorTests
    {
        [Fact]
        public void ValidateKeyRefusesWrongLengthAndWrongChecksum()
        {
            var generator = new LicenseGenerator();
            Assert.False(generator.ValidateKey("ABCDE-FGHI"));
            Assert.False(generator.ValidateKey("ABCDE-FGHIJ"));
        }
    }
}
