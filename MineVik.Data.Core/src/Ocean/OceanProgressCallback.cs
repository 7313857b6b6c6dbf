/*
 * Handler signature receiving the sender and an OceanProgressEventArgs.
 */
namespace MineVik.Data.Core.Ocean
{
    public delegate void OceanProgressCallback(object sender, OceanProgressEventArgs e);
}
