using System;
using System.Linq;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.UI.Support.Models
{
    /*! \ingroup UINL
     *  \class  CyveZo::Fuse::UI::Support::Models::FrequencyLoweringModel
     *  \brief  A class representing the frequency lowering model.
     *  
     *  \remarks
     *          This is used to provide access to framework information and helpers
     *          in the form of simple API calls.
     *          
     *          Any frequency lowering specific methods should be placed here to keep
     *          this separate code out of the View Model.
     *  
     *          Specific methods could be convert compression ratio to a visible string. 
     *          
     *  \date    2015-04-06
     */
    public class FrequencyLoweringModel
    {
        #region Fields
        /// <summary>
        /// The frame work controller
        /// </summary>
        private readonly IFrameWorkController _FrameworkController;
        #endregion

        #region Constructors

        /*!
         *  \brief  Constructor
         *  
         *  \param  frameworkController : The framework controller used for on program query calls
         *  
         *  \details	Creates a new instance of FrequencyLoweringModel. Constructor will
         *              check for null parameters.
         */
        public FrequencyLoweringModel(IFrameWorkController frameworkController)
        {
            // Every query method uses the controller without a null check, so a null controller is
            // rejected here instead of failing on the first query.
            if (frameworkController == null)
            {
                throw new ArgumentNullException("frameworkController");
            }

            _FrameworkController = frameworkController;
        }

        #endregion

        #region Public Methods

        /*!
         *  \brief	HasFrequencyLoweringOnProgram
         *  
         *  \param  programToCheck : The program to check
         *  
         *  \return	true if program has frequency lowering
         *  
         *  \details	Checks to see if program has frequency lowering
         */
        public bool HasFrequencyLoweringOnProgram(IProgram programToCheck)
        {
            // A null program is reported as having no frequency lowering rather than throwing, so
            // callers can pass an unselected program.
            if (programToCheck == null)
            {
                return false;
            }
            // Presence of the "FreqLow.Level" feature is the sole test; the side and program index
            // of the program pick which instrument and slot are queried.
            return _FrameworkController.HasFeatureOnProgram(programToCheck.Side, "FreqLow.Level",
                                                                programToCheck.ProgramIndex);
        }

        /*!
         *  \brief	GetCompressionRatio
         *  
         *  \param  programToGetCompressionRationFrom : The program to get compression ratio from
         *  
         *  \return	The compression ratio
         *  
         *  \details    Queries the framework for compression ratio. This needs to be formatted correctly before display.
         *  
         */
        public string GetCompressionRatio(IProgram programToGetCompressionRationFrom)
        {
            // Stays empty when the program is null, lacks the compression-ratio feature, or the
            // stored value is not a string (the "as string" cast yields null in that last case).
            var compressionRatio = string.Empty;
            if (programToGetCompressionRationFrom != null
                && _FrameworkController.HasFeatureOnProgram(programToGetCompressionRationFrom.Side, "FreqLow.CompressionRatio",
                                                                   programToGetCompressionRationFrom.ProgramIndex))
            {
                // The framework value is returned as raw text; formatting for display is left to
                // the caller.
                compressionRatio = _FrameworkController.GetFeatureOnProgram(programToGetCompressionRationFrom.Side, programToGetCompressionRationFrom.ProgramIndex,
                                                              "FreqLow.CompressionRatio") as string;
            }

            return compressionRatio;
        }

        /*!
         *  \brief	GetKneePoint
         *  
         *  \param  programToGetTheKneepointFrom : The program to get the kneepoint from
         *  
         *  \return	The knee point
         *  
         *  \details	Queries the framework for the kneepoint for the passed in program. As always, if the 
         *              program does not have the kneepoint feature then a suitable invalid value is returned
         */
        public double GetKneePoint(IProgram programToGetTheKneepointFrom)
        {
            // double.MinValue marks "no knee point" when the program is null or lacks the feature.
            var kneepoint = double.MinValue;

            if (programToGetTheKneepointFrom != null
                 && _FrameworkController.HasFeatureOnProgram(programToGetTheKneepointFrom.Side, "FreqLow.Kneepoint",
                                                                programToGetTheKneepointFrom.ProgramIndex))
            {
                // TryParse writes 0 into kneepoint when the text is null or not a number, so an
                // unparsable value comes back as 0, not as double.MinValue.
                double.TryParse(_FrameworkController.GetFeatureOnProgram(programToGetTheKneepointFrom.Side, programToGetTheKneepointFrom.ProgramIndex,
                                                                         "FreqLow.Kneepoint") as string, out kneepoint);
            }
            return kneepoint;
        }

        /*!
         *  \brief	IsFrequencyLoweringEnabled
         *  
         *  \param  programToCheck : The program to check for FL being enabled
         *  
         *  \return	true if program has frequency lowering and it is enabled. Otherwise returns false.
         *  
         *  \details	Checks the program to make sure that the FL  model is not
         * equal to FreqLow.LevelOff which means frequency lowering is not enabled
         */
        public bool IsFrequencyLoweringEnabled(IProgram programToCheck)
        {
            // Need to get the value from the model, so we can determine if FreqLow is in the off position
            // It is not possible to have RangeMin use Auto for FL, so having RangeMin is enough to determine
            // if frequency lowering is available.
            if (programToCheck != null
                && programToCheck.Environment != null
                && programToCheck.Environment.Features != null
                && HasFrequencyLoweringOnProgram(programToCheck))
            {
                // Hate that we have to do this, but it is the most safe way to get the level off default.....
                var featureToCheck = programToCheck.Environment.Features.Values.FirstOrDefault(x => x.ID == "FreqLow.Level");
                // Enabled means the current value differs from the feature's own "LevelOff" entry;
                // a missing feature or a missing "LevelOff" key counts as disabled.
                return featureToCheck != null &&
                       featureToCheck.Values.ContainsKey("LevelOff") &&
                       featureToCheck.Value != featureToCheck.Values["LevelOff"];
            }

            // Also reached when the environment or its feature list is null, so a partly built
            // program reads as disabled.
            return false;
        }
        #endregion
    }
}
