using System.IO;
using System.Text;
using Xunit;

namespace Lantalix.Media.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void ChangeFourCC_ReplacesWholeEntriesAnywhereInTheFile()
        {
            // A broken entry near the start stays; a whole one past the first 512 bytes is replaced.
            string path = Path.GetTempFileName();
            byte[] data = new byte[1200];
            Encoding.ASCII.GetBytes("IMxEC").CopyTo(data, 10);
            Encoding.ASCII.GetBytes("IMEC").CopyTo(data, 1000);
            File.WriteAllBytes(path, data);

            Assert.True(Utils.ChangeFourCC(path, Utils.FourCC.IMEC, Utils.FourCC.XVID));

            Encoding.ASCII.GetBytes("XVID").CopyTo(data, 1000);
            Assert.Equal(data, File.ReadAllBytes(path));
            File.Delete(path);
        }
    }
}
