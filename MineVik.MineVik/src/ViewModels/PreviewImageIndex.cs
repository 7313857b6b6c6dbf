/*
 * Numbers the three preview image slots starting at 1, so a default value of 0 matches no member.
 */
using MineVik.MessagingServer.Models;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace MineVik.MineVik.ViewModels
{
    public enum PreviewImageIndex
    {
        PreviewImageOne = 1,
        PreviewImageTwo = 2,
        PreviewImageThree = 3
    }
}
