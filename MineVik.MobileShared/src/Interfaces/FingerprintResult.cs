/*
 * Pairs a biometric check's boolean outcome with the FingerprintStatus it ended in.
 */
namespace MineVik.MobileShared.Interfaces
{
    public class FingerprintResult
    {
        public bool Result { get; set; }
        public FingerprintStatus Status { get; set; }
    }
}
