using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Class for Counseling CounselingPrintPreviewPage 
    /// </summary>
    public class CounselingPrintPreviewViewModel : IDisposable
    {
        #region Internal types

        /// <summary>
        /// Constants for special fields Ids
        /// </summary>
        private const string StrId_PrintTemplate_ProgramsTitle = "3065";
        /// <summary>
        /// The number of lines allowed for a field.
        /// </summary>
        private const int _MaxLines = 5;

        #endregion Internal types

        #region Private Variables

        private int _IndexSelected;

        #endregion //Private Variables

        #region Construction and Initializing
        public CounselingPrintData PrintData { get; set; }
        public PrintManager PrintManagerObj { get; set; }

        public Patient PatientInfo
        {
            // Read from the session on every access, so it reflects whichever patient is current.
            get { return Session.Instance.Patient; }
        }

        public AssetPresenter Presenter { get; set; }

        public String DataFile { get; set; }

        /// <summary>
        /// Construct the Counseling programs print page
        /// </summary>
        /// <param name="presenter"></param>
        public CounselingPrintPreviewViewModel( AssetPresenter presenter, string datafile, PrintManager printManager )
        {
            Presenter = presenter;
            PrintManagerObj = printManager;
            DataFile = datafile;

            PrintData = new CounselingPrintData( datafile, ConfigMan.Instance.StrServiceManager );

            if (presenter is SoundPresenter)
            {
                SoundPresenter soundP = presenter as SoundPresenter;
                // The indexer runs before the null check, so SelectedIndex must be a valid index
                // into SoundAssets.
                SoundAsset sound = soundP.SoundAssets[  soundP.SelectedIndex ];
                _IndexSelected = soundP.SelectedIndex;

                if ( sound != null )
                {
                    //use background image from the soundasset for the drawing canvas to be shown
                    PrintData.AssetImage = PrintManagerObj.GetImageViewbox( sound.ImagePath, presenter.DrawingCanvas );
                }
            }
            else if( presenter is DocPresenter )
            {
                DocPresenter docP = presenter as DocPresenter;
                // Document pages are printed from the viewbox that GridPage assigns; it must have
                // been shown before this runs.
                PrintData.AssetImage = PrintManagerObj.GetImageViewbox( docP.ViewBox );
            }
            else
            {
                PrintData.AssetImage = PrintManagerObj.GetImageViewbox( presenter.ImagePath, presenter.DrawingCanvas );
            }


            PrintData.IconPath = presenter.IconPath;                                        //set iconpath with the presenter iconpath
            PrintData.ShowExplanation = ( presenter.Explanations.Count > 0 );               //determines explanations are available
            PrintData.Explanations = presenter.Explanations;                                //set the explanations with the presenter explanations
            // Without explanations the asset image spans both columns of the preview grid; with
            // them it takes only the left column.
            PrintData.AssetGridColumnSpan = PrintData.ShowExplanation ? 1 : 2;              //AssetGridColumnSpan depends on the presence of the explanations
        }

        #endregion Construction and Initializing

        #region Dispose

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            PrintData = null;
            Presenter = null;
        }

        #endregion //Dispose
    }
}
