/*
 * Disposable per-ear drawing surface supporting undo, reset and tool-type change.
 */
using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CounselingAudiogram.Interfaces
{
	public interface IDrawingCanvas : IDisposable
	{
		EarSide Side { get; set; }
		void Undo();
		void Reset();
		void ChangeToolType();
	}
}
