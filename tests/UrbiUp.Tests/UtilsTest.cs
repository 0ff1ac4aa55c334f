using System.IO;
using System.Threading.Tasks;
using UrbiUpComponent;
using Xunit;

namespace UrbiUp.Tests
{
    public class UtilsTest
    {
        [Fact]
        public void AttendiFineLock_FileSparitoNonAttendeOltre()
        {
            // Random name, so no such file exists.
            FileInfo sparito = new FileInfo(Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".pdf"));
            // Fails unless the call on a missing file returns within 30 seconds.
            Assert.True(Task.Run(() => Utils.attendiFineLock(sparito)).Wait(30000));
        }
    }
}
