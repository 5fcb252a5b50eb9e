/*
 * Keeps an ordered queue of navigation steps, each naming a navigation region, a content region
 * and a navigation item ID. AddPath appends to the tail, the Current properties read the head, and
 * NextPath drops the head so the following step becomes current.
 */
using CyveZo.Fuse3.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.Controls.Navigation
{
    public class RegionNavigationPath
    {
        /// <summary>
        /// Represents a recorded region navigation path.
        /// </summary>

        List<RegionNavigationStep> _NavigationPath;
        /// <summary>
        /// The head at index 0 is the current step; it is null when the queue is empty, so every
        /// Current property then returns null.
        /// </summary>
        private RegionNavigationStep CurrentStep
        {
            get
            {
                if (_NavigationPath.Count <= 0)
                {
                    return null;
                }

                return _NavigationPath[0];
            }
        }

        public ICyveZoLogger Logger { get; private set; }
        public string CurrentNavigationRegion
        {
            get
            {
                return CurrentStep?.NavigationRegion;
            }
        }

        public string CurrentContentRegion
        {
            get
            {
                return CurrentStep?.ContentRegion;
            }
        }

        public string CurrentNavigationItemID
        {
            get
            {
                return CurrentStep?.NavigationItemID;
            }
        }

        public RegionNavigationPath(ICyveZoLogger logger)
        {
            Logger = logger;
            _NavigationPath = new List<RegionNavigationStep>();
        }

        /// <summary>
        /// Steps are consumed in the order added; no duplicate or null check is made.
        /// </summary>
        public void AddPath(string navigationRegion, string contentRegion, string navigationItemID)
        {
            _NavigationPath.Add(new RegionNavigationStep(navigationRegion, contentRegion, navigationItemID));
        }


        /// <summary>
        /// Does nothing on an empty queue; IsEmpty tells when every recorded step has been
        /// consumed.
        /// </summary>
        public void NextPath()
        {
            if (_NavigationPath.Count > 0)
            {
                _NavigationPath.RemoveAt(0);
            }
        }


        public bool IsEmpty
        {
            get
            {
                return _NavigationPath.Count == 0;
            }
        }

        /// <summary>
        /// Holds one step; its values are set only by the constructor.
        /// </summary>
        class RegionNavigationStep
        {
            public string NavigationRegion { get; private set; }
            public string ContentRegion { get; private set; }
            public string NavigationItemID { get; private set; }

            public RegionNavigationStep(string navigationRegion, string contentRegion, string navigationItemID)
            {
                NavigationRegion = navigationRegion;
                ContentRegion = contentRegion;
                NavigationItemID = navigationItemID;
            }
        }

    }
}
