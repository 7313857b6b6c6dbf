/*
 * Holds a signature as image bytes plus its drawn points.
 */
using Acr.XamForms.SignaturePad;
namespace MineVik.MineVik.ViewModels
{
    public class SignatureData
    {
        public byte[] Image { get; set; }
        public System.Collections.Generic.List<DrawPoint> DrawPoints { get; set; }
    }
}
