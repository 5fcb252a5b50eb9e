using System;
using System.Linq;
using CyveZo.Fuse.Domain.DomainSupport.Interfaces;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.Support.Adapters
{
    /*!
     *  \class  CyveZo::Fuse::UI::Support::Adapters::DAIRenamer
     *  \ingroup UINL
     *  \brief  A DAI renamer.
     *
     *  <STRONG>Future Refactoring Candidate</STRONG>\n
     *          This uses statis constants for Telecoil and DAI, that's not great. Should research
     *          better way to rename for this purpose.\n
     *      
     *  \date  3/21/2016
     */
    public class DAIRenamer : IDAIFeatureRenamer
    {
        #region Constants
        /// <summary>
        /// These are string-service lookup keys, not display text.
        /// </summary>
        public static class LocalStringIDs
        {
            public const string TelBalance = "6283";
            public const string DaiBalance = "6976";
            public const string TelDaiBalance = "6977";
            public const string DaiTelBalance = "6978";
        }
        #endregion

        #region Fields

        /*! \var	_StringService
         *  \brief	A service providing access to localized string values. */
        private readonly IStringServiceManager _StringService;
        #endregion

        #region Constructors

        /*! \fn	public DAIRenamer( IStringServiceManager strService )
         *  \brief	Constructor.
         *  
         *  \param	strService	The string service.
         */
        public DAIRenamer(IStringServiceManager strService)
        {
            // Check for null
            //
            if (strService == null)
            {
                throw new ArgumentNullException("strService", "strService cannot be null");
            }

            _StringService = strService;
        }
        #endregion

        #region IDAIFeatureRenamer methods

        /*! \fn	public void RenameDaiFeaturesCombinedSides( CombinedFeatureBase featureToRename, IEnvironment curLeftEnvironment, IEnvironment curRightEnvironment )
         *  \brief	Combined sides of the two environments.
         *  
         *  \param	featureToRename     	The feature to rename.
         *  \param	curLeftEnvironment  	The current left environment.
         *  \param	curRightEnvironment 	The current right environment.
         */
        public void RenameDaiFeaturesCombinedSides(CombinedFeatureBase featureToRename, IEnvironment curLeftEnvironment,
                                                    IEnvironment curRightEnvironment)
        {
            if (featureToRename != null)
            {
                // Combined features get their name from which of the two sides carry a "DAI"
                // feature.
                var daiRight = IsDai(curRightEnvironment);
                var daiLeft = IsDai(curLeftEnvironment);

                // When neither side is DAI, the name is left unchanged.
                if (daiRight && daiLeft)
                {
                    // If both are DAI, then this is the DAI balance
                    featureToRename.Name = _StringService.GetString(LocalStringIDs.DaiBalance);
                }
                else if (daiRight && curLeftEnvironment != null)
                {
                    // If right is DAI and Left is a valid environment, then left must be telecoil
                    featureToRename.Name = _StringService.GetString(LocalStringIDs.DaiTelBalance);
                }
                else if (daiRight)
                {
                    // if right is DAI and left is null then this must be just the independent DAI balance
                    featureToRename.Name = _StringService.GetString(LocalStringIDs.DaiBalance);
                }
                else if (daiLeft && curRightEnvironment != null)
                {
                    // If left is DAI and right is a valid environment, then right must be telecoil
                    featureToRename.Name = _StringService.GetString(LocalStringIDs.TelDaiBalance);
                }
                else if (daiLeft)
                {
                    // if left is DAI and right is null then this must be just the independent DAI balance
                    featureToRename.Name = _StringService.GetString(LocalStringIDs.DaiBalance);
				}
            }
        }

        /*! \fn	public void RenameDaiFeaturesIndependentSides( Feature featureToRename, IEnvironment curEnvironment )
         *  \brief	Renames the passed in feature to the DAI Independent Side string.
         *  
         *  \param	featureToRename	The feature to rename.
         *  \param	curEnvironment 	The current environment.
         */
        public void RenameDaiFeaturesIndependentSides(Feature featureToRename, IEnvironment curEnvironment)
        {
            if (featureToRename != null)
            {
                var isDAI = false;

                if (curEnvironment != null && curEnvironment.Features != null)
                {
                    // Unlike IsDai, a null Features collection here just means not DAI.
                    isDAI = curEnvironment.Features.Values.Any(f => f.ID == "DAI");
                }

                if (isDAI)
                {
                    // A feature with no DAI in its environment keeps its current name.
                    featureToRename.Name = _StringService.GetString(LocalStringIDs.DaiBalance);
                }
            }
        }

        #endregion

        #region Helpers

        /*! \fn	private bool IsDai(IEnvironment curEnvironment)
         *  \brief	Query if 'curEnvironment' is a DAI environment.
         *  
         *  \param	curEnvironment	The cur environment.
         *  
         *  \return	true if dai, false if not.
         */
        private bool IsDai(IEnvironment curEnvironment)
        {
            if (curEnvironment == null)
            {
                return false;
            }

            // Features is not null-checked here, unlike the independent-side method.
            return curEnvironment.Features.Values.Any(f => f.ID == "DAI");
        }
        #endregion
    }
}
