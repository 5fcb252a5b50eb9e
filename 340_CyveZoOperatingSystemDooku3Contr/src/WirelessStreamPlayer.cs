/*
 * Declares a blackboard component with two configuration-flagged properties; both streaming
 * methods throw NotSupportedException on every call, so nothing is streamed.
 */
using System;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Environment;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    [Property("Os.NumberOfSas", typeof(int), FromConfiguration = true, DefaultValue = 3)]
    [Property("Os.JumpToSpecificSasIndexTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)50, DefaultValue = (short)5000)]
    public class WirelessStreamPlayer : BlackboardComponent
    {
        public void StopStreaming(Channel channel, Accessory streamer)
        {
            throw new NotSupportedException("StopStreaming is a deprecated function, please stop using it");
        }

        /// <summary>
        /// Marked as a shared command, yet every call still ends in the exception below.
        /// </summary>
        [SharedCommand]
        public void StartStreaming(Channel channel, Accessory streamer)
        {
            throw new NotSupportedException("StartStreaming is a deprecated function, please stop using it");
        }
    }
}
