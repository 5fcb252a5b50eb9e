/*
 * Represents one ear's side of a program row: holds a location label and reserve-gain text, reads
 * its display name from a header builder for its ear, and passes Refresh and Dispose on to that
 * builder.
 */
using System;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.Common;

namespace CyveZo.Talrelio
{
    public class ProgramRowBinder : IDisposable
    {
        public String Location { get; set; }
        /// <summary>
        /// Computed on every read, so it shows the builder's state after its most recent Refresh,
        /// not a value stored at construction.
        /// </summary>
        public ObjectNameBuilder Name { get { return _HeaderBuilder.GetNameForSide(_Ear); } }
        public String ReserveGainDesc { get; set; }

        private HeaderBuilder _HeaderBuilder;
        private readonly EarSide _Ear;

        public ProgramRowBinder(HeaderBuilder builder, EarSide ear)
        {
            if (builder == null)
                throw new ArgumentNullException("builder", "Constructor arguments to ProgramRowBinder cannot be null.");
            _HeaderBuilder = builder;
            _Ear = ear;
        }

        public void Refresh()
        {
            if (_HeaderBuilder != null) { _HeaderBuilder.Refresh(); }
        }

        public void Dispose()
        {
            if (_HeaderBuilder != null)
            {
                _HeaderBuilder.Dispose();
                _HeaderBuilder = null;
            }
        }
    }
}
