// Stand-in for the partial-key-verification key checker AppSoftware.LicenceEngine
// (KeyVerification.PkvKeyCheck and Common.KeyByteSet). The library can't be had. This stand-in
// refuses every key.

using AppSoftware.LicenceEngine.Common;

namespace AppSoftware.LicenceEngine.Common
{
    public class KeyByteSet
    {
        public KeyByteSet(int keyByteNumber, string keyByteSeed)
        {
        }
    }
}

namespace AppSoftware.LicenceEngine.KeyVerification
{
    public class PkvKeyCheck
    {
        public bool CheckKeyChecksum(string key, int totalKeyParts)
        {
            return false;
        }

        public PkvLicenceKeyResult CheckKey(string key, KeyByteSet[] keyByteSetsToCheck, int totalKeyParts, string[] blackListedSeeds)
        {
            return PkvLicenceKeyResult.KeyInvalid;
        }
    }
}
