using System;
using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The name of one program place over its two sides (used by the program
    /// tabs, the summary's program rows and the patient print): one name where the sides are equivalent, else
    /// the first side's name, " | ", the second's; a side's name is its environment's name and suffix. Rebuilt
    /// whenever a side's tone-generator or microphone state changes.
    /// </summary>
    public class HeaderBuilder : INotifyPropertyChanged, IDisposable
    {
        private const string Separator = " | ";

        private HeaderSide _LeftSide;
        private HeaderSide _RightSide;
        private readonly IStringServiceManager _StringServiceManager;
        private ObjectNameBuilder _Name;

        public event PropertyChangedEventHandler PropertyChanged;

        public HeaderBuilder(HeaderSide leftSide, HeaderSide rightSide, IStringServiceManager strManager)
        {
            if (leftSide == null || rightSide == null)
                throw new ArgumentNullException("leftSide, rightSide", "A header needs both sides.");

            _LeftSide = leftSide;
            _RightSide = rightSide;
            _StringServiceManager = strManager;
            _LeftSide.BuilderUpdateCallback = Build;
            _RightSide.BuilderUpdateCallback = Build;
            Build();
        }

        /// <summary>
        /// Null while neither side shows a program.
        /// </summary>
        public ObjectNameBuilder Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// The name one side's row shows: the shared name where the sides are equivalent, else the side's own.
        /// </summary>
        public ObjectNameBuilder GetNameForSide(EarSide side)
        {
            HeaderSide own = side == EarSide.RIGHT_EAR ? _RightSide : _LeftSide;
            HeaderSide other = side == EarSide.RIGHT_EAR ? _LeftSide : _RightSide;
            if (own == null || !own.ShouldShow())
                return new ObjectNameBuilder();
            if (other != null && other.ShouldShow() && own.IsEquivalentTo(other))
                return _Name ?? new ObjectNameBuilder();
            return SideName(own);
        }

        /// <summary>
        /// Listens again to the sides' current environments and rebuilds the name.
        /// </summary>
        public void Refresh()
        {
            if (_LeftSide == null || _RightSide == null)
                return;
            _LeftSide.RefreshListeners();
            _RightSide.RefreshListeners();
            Build();
        }

        private void Build()
        {
            // The sides call back while the constructor sets them up, before both are in place.
            if (_LeftSide == null || _RightSide == null)
                return;

            bool showLeft = _LeftSide.ShouldShow();
            bool showRight = _RightSide.ShouldShow();
            ObjectNameBuilder name = null;
            if (showLeft && showRight)
            {
                name = SideName(_LeftSide);
                if (!_LeftSide.IsEquivalentTo(_RightSide))
                {
                    name.Add(Separator);
                    name.Add(SideName(_RightSide));
                }
            }
            else if (showLeft)
            {
                name = SideName(_LeftSide);
            }
            else if (showRight)
            {
                name = SideName(_RightSide);
            }

            _Name = name;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("Name"));
        }

        private static ObjectNameBuilder SideName(HeaderSide side)
        {
            var name = new ObjectNameBuilder();
            ObjectName environmentName = side.GetEnvironmentName();
            if (environmentName != null)
                name.Add(environmentName);
            string suffix = side.GetEnvironmentSuffix();
            if (!string.IsNullOrEmpty(suffix))
                name.Add(suffix);
            return name;
        }

        public void Dispose()
        {
            if (_LeftSide != null)
                _LeftSide.Dispose();
            if (_RightSide != null)
                _RightSide.Dispose();
            _LeftSide = _RightSide = null;
            _Name = null;
        }
    }
}
