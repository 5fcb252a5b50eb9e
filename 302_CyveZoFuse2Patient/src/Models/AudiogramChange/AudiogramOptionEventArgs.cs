/*
 * Event data naming the ear side and the audiogram option an event refers to; both are set in the
 * constructor and are read-only.
 */
using System;

using CyveZo.Fuse2.Patient.Support;
using CyveZo.XPlatform.Common;

namespace  CyveZo.Fuse2.Patient.Models.AudiogramChange
{
   public class AudiogramOptionEventArgs : EventArgs
   {
      public AudiogramOptionEventArgs(EarSide side, AudiogramOptionType optionType)
      {
         Side = side;
         OptionType = optionType;
      }
      public EarSide Side { get; }
      public AudiogramOptionType OptionType { get;  }
      
   }
}
