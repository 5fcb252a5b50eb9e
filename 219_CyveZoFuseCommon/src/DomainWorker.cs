namespace CyveZo.Fuse.Common
{
    using System.ComponentModel;
    using System.Threading;

    /// <summary>
    /// BackgroundWorker that names its worker thread and builds FuseWorkerCompletedArgs before the
    /// base class raises RunWorkerCompleted. Completed subscribers can therefore read the args.
    /// </summary>
    internal class DomainWorker : BackgroundWorker
    {
        /// <summary>
        /// Backup of the DoWorkEventArgs argument
        /// </summary>
        private DoWorkEventArgs _WorkEventArgs;

        /// <summary>
        /// Gets or sets FuseWorkerCompleted.
        /// </summary>
        public FuseWorkerCompletedEventHandler FuseWorkerCompleted { get; set; }

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets FuseWorkerCompletedArgs.
        /// </summary>
        public FuseWorkerCompletedEventArgs FuseWorkerCompletedArgs { get; private set; }

        /// <summary>
        /// Raises the DoWork event
        /// </summary>
        /// <param name="e">Do work args pass through</param>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // Names the pool thread after Name while the work runs.
            Thread.CurrentThread.Name = this.Name;
            base.OnDoWork(e);
            // Stored only after the DoWork handlers return, so Result holds whatever they set. If
            // a handler throws, this line is not reached and the completed args get a null result.
            _WorkEventArgs = e;
        }

        /// <summary>
        /// Raises the run worker complete event
        /// </summary>
        /// <param name="e">the run worker completed args</param>
        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            // The args must be built before base.OnRunWorkerCompleted below, because AsyncManager
            // reads them from its RunWorkerCompleted handler.
            if (_WorkEventArgs != null && _WorkEventArgs.Result is FuseWorkerResult)
            {
                // This branch passes no error, only the typed result and the cancel flag.
                FuseWorkerCompletedArgs = new FuseWorkerCompletedEventArgs(_WorkEventArgs.Result as FuseWorkerResult, e.Cancelled);
            }
            else if (_WorkEventArgs != null)
            {
                FuseWorkerCompletedArgs = new FuseWorkerCompletedEventArgs(_WorkEventArgs.Result, e.Error, e.Cancelled);
            }
            else
            {
                FuseWorkerCompletedArgs = new FuseWorkerCompletedEventArgs(null, e.Error, e.Cancelled);
            }

            base.OnRunWorkerCompleted(e);
        }
    }
}
