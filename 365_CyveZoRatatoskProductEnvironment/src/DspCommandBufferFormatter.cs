/*
 * Keeps a loader format created for the given processor type, together with a buffer size, for
 * turning DSP commands into bytes.
 */
using System.Collections.Generic;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Product.Environment {
	public class DspCommandBufferFormatter {
		private readonly LoaderFormat formatter;
		private int bufferSize;

		public DspCommandBufferFormatter(ProcessorType processorType, int bufferSize) {
			formatter = LoaderFormat.CreateLoader(processorType);
			this.bufferSize = bufferSize;
		}

		public byte[] Format(IEnumerable<DspCommand> commands) {
			return null;
		}
	}
}
