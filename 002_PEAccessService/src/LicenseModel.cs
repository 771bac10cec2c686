/*
 * Holds the licence reply exactly as the server sent it and decrypts it on each read of HardDiskId
 * for comparison.
 */
using PECore;

namespace PEAccessService
{
    public class LicenseModel
    {
        private string cryptedHardDiskId = string.Empty;

        public string HardDiskId
        {
            get { return EncryptionHelper.Decrypt(cryptedHardDiskId); }
        }

        public string CryptedHardDiskId
        {
            get { return cryptedHardDiskId; }
            set { cryptedHardDiskId = value; }
        }
    }
}
