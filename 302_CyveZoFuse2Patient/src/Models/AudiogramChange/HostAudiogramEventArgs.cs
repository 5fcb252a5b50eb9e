/*
 * Event data carrying a single audiogram, set in the constructor and read-only afterwards.
 */
using System;

using CyveZo.XPlatform.Curves;

namespace  CyveZo.Fuse2.Patient.Models.AudiogramChange
{
   public class HostAudiogramEventArgs : EventArgs
   {
      public HostAudiogramEventArgs(IAudiogram audiogram)
      {
         Audiogram = audiogram;
      }
      public IAudiogram Audiogram { get; }
   }
}
