/*
 * Orientation contract for reading or forcing the device orientation, plus a message type whose
 * fixed MessageId keys change notifications that carry the new orientation.
 */
namespace MineVik.MobileShared.Interfaces
{
    public enum DeviceOrientations {
        Undefined,
        LeftLandscape,
        RightLandscape,
        Portrait,
        UpsideDownPortrait
    }


    public interface IDeviceOrientation
    {
        DeviceOrientations GetOrientation();

        void SetOrientation(DeviceOrientations orientation);
    }


    public class DeviceOrientationChangeMessage
    {
        public DeviceOrientations Orientation { get; set; }
        public static string MessageId { get { return "DeviceOrientation.Forms.Plugin.OrientationChangeMessage"; } }
    }
}
