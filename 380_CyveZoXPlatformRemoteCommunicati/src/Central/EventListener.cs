using System.Threading.Tasks;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Central
{
    using Domain.BaseClasses;

    /// <summary>
    /// Handles one received event of type <typeparamref name="T"/>.
    /// </summary>
    public delegate Task EventListener<in T>(object sender, T args) where T : EventBase;
}
