/*
 * A report section made of a localized header and an arbitrary content object. The header comes
 * from a string ID, and an ear label comes from the ear side. The content's lifecycle is forwarded
 * only when it implements ILazyInitializable or IDisposable. The base is always handled before the
 * content during setup.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class HeaderedContentViewModel : ReportSectionBase
    {
        /// <summary>
        /// These IDs are registered in the constructor. The constructor then looks up literals that
        /// carry the same values.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            //Earsides
            public const string LEFT_EAR = "2914";
            public const string RIGHT_EAR = "7569";

        }

        private ObjectName _SectionName;
        public ObjectName SectionName
        {
            get => _SectionName;
            set
            {
                if (value != _SectionName)
                {
                    SetProperty(ref _SectionName, value);
                }
            }
        }

        private string _SectionNameStringID;
        public string SectionNameStringID
        {
            get => _SectionNameStringID;
            set
            {
                // Storing the ID also resolves SectionName through GetString. SectionName
                // therefore follows every assignment, including one that repeats the same ID.
                SetProperty(ref _SectionNameStringID, value);
                this.SectionName = GetString(value);
            }
        }

        private object _SectionContent;
        public object SectionContent
        {
            get => _SectionContent;
            set
            {
                if (value != _SectionContent)
                {
                    SetProperty(ref _SectionContent, value);
                }
            }
        }



        private string _SectionDisplayName;
        public string SectionDisplayName
        {
            get => _SectionDisplayName;
            set
            {
                if (value != _SectionDisplayName)
                {
                    SetProperty(ref _SectionDisplayName, value);
                }
            }
        }

        public HeaderedContentViewModel(IStringServiceManager stringService,
                                        ICyveZoDialogService cyvezoDialogService,
                                        SummaryReportType sectionReportType,
                                        EarSide earSide) : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            // The strings are registered before the GetString calls below.
            AddStrings(typeof(RunTimeStringIDs));

            // Left gives the left-ear label and Right the right-ear label. Any other side, such as
            // Both, leaves SectionDisplayName null. A lookup that returns null gives an empty
            // string.
            if (earSide == EarSide.Left)
            {
                SectionDisplayName = GetString("2914")?.StringValue ?? string.Empty;
            }
            else if (earSide == EarSide.Right)
            {
                SectionDisplayName = GetString("7569")?.StringValue ?? string.Empty;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // Content is initialized only when it implements ILazyInitializable, and only after
            // the base. Any other object is left untouched.
            if(SectionContent is ILazyInitializable lazySectionContent)
                lazySectionContent.Initialize();
        }

        public async override Task InitializeAsync()
        {
            await base.InitializeAsync();

            if(SectionContent is ILazyInitializable lazySectionContent)
                await lazySectionContent.InitializeAsync();
        }

        /// <summary>
        /// The content is disposed first, when it implements IDisposable, then the base.
        /// </summary>
        public override void Dispose()
        {
            (SectionContent as IDisposable)?.Dispose();
            base.Dispose();
        }
    }
}
