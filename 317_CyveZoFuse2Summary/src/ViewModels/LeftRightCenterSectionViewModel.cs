/*
 * Holds up to three content objects, left, right and center, for one report row. It passes lazy
 * initialization and disposal to each one that supports it, and keeps separate completion flags
 * for the sync and async paths.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;


namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class LeftRightCenterSectionViewModel : ILazyInitializable, IDisposable
    {
        public SummaryReportType ReportType { get; set; }
        public object ContentLeft { get; set; }
        public object ContentRight { get; set; }
        public object ContentCenter { get; set; }

        public bool IsInitialized { get; set; }

        public bool IsInitializedAsync { get; set; }



        /// <summary>
        /// Runs in the order left, right, center. Null slots and slots that are not lazy are
        /// skipped. IsInitialized becomes true even when all three slots are empty, and repeated
        /// calls run again.
        /// </summary>
        public void Initialize()
        {
            if (ContentLeft is ILazyInitializable lz)
                lz.Initialize();
            if (ContentRight is ILazyInitializable lz1)
                lz1.Initialize();
            if (ContentCenter is ILazyInitializable lz2)
                lz2.Initialize();

            IsInitialized = true;

        }

        /// <summary>
        /// Each slot is awaited before the next starts. If one throws, the later slots are not
        /// started and IsInitializedAsync stays false.
        /// </summary>
        public async Task InitializeAsync()
        {
            if (ContentLeft is ILazyInitializable lz)
                await lz.InitializeAsync();
            if (ContentRight is ILazyInitializable lz1)
                await lz1.InitializeAsync();
            if (ContentCenter is ILazyInitializable lz2)
                await lz2.InitializeAsync();

            IsInitializedAsync = true;
        }

        /// <summary>
        /// Each slot that implements IDisposable is disposed; null or plain objects are skipped.
        /// </summary>
        public void Dispose()
        {
            (ContentLeft as IDisposable)?.Dispose();
            (ContentRight as IDisposable)?.Dispose();
            (ContentCenter as IDisposable)?.Dispose();
        }
    }
}
