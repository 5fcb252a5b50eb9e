/*
 * Bindable state for one program entry used when relating programs automatically. It records which
 * ears hold a program, whether the entry is the source or the destination, and its display,
 * program and array positions. Every property uses Prism's SetProperty, which stores the value and
 * raises PropertyChanged only when the new value differs from the old one, so setting the same
 * value twice notifies once.
 */
using Prism.Mvvm;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;

namespace CyveZo.Fuse2.ProgramStrip.Support
{
    public class AutoRelateProgramViewModel : BindableBase
    {
        private bool _HasLeftProgram;
        public bool HasLeftProgram
        {
            get { return _HasLeftProgram; }
            set { SetProperty(ref _HasLeftProgram, value); }
        }

        private bool _HasRightProgram;
        public bool HasRightProgram
        {
            get { return _HasRightProgram; }
            set { SetProperty(ref _HasRightProgram, value); }
        }

        private bool _IsProgram;
        public bool IsProgram
        {
            get { return _IsProgram; }
            set { SetProperty(ref _IsProgram, value); }
        }

        private int _DisplayIndex;
        public int DisplayIndex
        {
            get { return _DisplayIndex; }
            set { SetProperty(ref _DisplayIndex, value); }
        }

        private bool _IsSourceProgram;
        public bool IsSourceProgram
        {
            get { return _IsSourceProgram; }
            set { SetProperty(ref _IsSourceProgram, value); }
        }

        private bool _IsDestinationProgram;
        public bool IsDestinationProgram
        {
            get { return _IsDestinationProgram; }
            set { SetProperty(ref _IsDestinationProgram, value); }
        }

        private List<object> _ProgramName;
        public List<object> ProgramName
        {
            get { return _ProgramName; }
            set { SetProperty(ref _ProgramName, value); }
        }

        private int _ProgramIndex;
        public int ProgramIndex
        {
            get { return _ProgramIndex; }
            set { SetProperty(ref _ProgramIndex, value); }
        }

        private int _ProgramArrayIndex;
        public int ProgramArrayIndex
        {
            get { return _ProgramArrayIndex; }
            set { SetProperty(ref _ProgramArrayIndex, value); }
        }

        /// <summary>
        /// Reports the flag for a single ear. EarSide.Both and any other value return false, even
        /// when both HasLeftProgram and HasRightProgram are true, so callers must ask about each
        /// ear separately.
        /// </summary>
        public bool HasProgram(EarSide side)
        {
            switch (side)
            {
                case EarSide.Right:
                    return HasRightProgram;
                case EarSide.Left:
                    return HasLeftProgram;
                default:
                    return false;
            }
        }
    }
}
