/*
 * Each method walks one Windows Installer enumeration by index, starting at 0 and calling the
 * native function until it returns anything other than success, and yields one value per
 * successful call. Because these are iterators, no native call runs until the caller starts
 * enumerating, and the final error check runs only once enumeration runs past the last item.
 * NoMoreItems counts as the normal end; any other stopping code goes to Check. The qualifier and
 * patch enumerators return variable-length text, so they retry once with larger buffers when told
 * MoreData. The client and qualifier enumerators yield nothing for a null or empty component code.
 */
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace MinoNex.Interop
{
	public static partial class Msi	
	{
		public static IEnumerable<string> EnumClients(string componentCode)
		{
			if (!string.IsNullOrEmpty(componentCode))
			{
				Error error = Error.Success;

				// The loop runs only while the previous call succeeded, so the code that stopped
				// it stays in error for the check after the loop.
				for (int i = 0; Error.Success == error; ++i)
				{
					StringBuilder productCode = new StringBuilder(GuidBufferSize);
					error = NativeMethods.MsiEnumClients(componentCode, i, productCode);

					if (Error.Success == error)
					{
						// Only the first GuidLength characters of the buffer are taken.
						yield return productCode.ToString(0, GuidLength);
					}
				}

				// NoMoreItems ends the enumeration normally, so only other codes reach Check.
				if (Error.NoMoreItems != error)
				{
					Check(error);
				}
			}
		}
		
		public static IEnumerable<ComponentQualifier> EnumComponentQualifiers(string componentCode)
		{
			if (!string.IsNullOrEmpty(componentCode))
			{
				Error error = Error.Success;
				int qualifierBufferSize = DefaultBufferSize;
				StringBuilder qualifier = new StringBuilder(qualifierBufferSize);
				int applicationDataBufferSize = DefaultBufferSize;
				StringBuilder applicationData = new StringBuilder(applicationDataBufferSize);

				for (int index = 0; Error.Success == error; ++index)
				{
					// The native call writes lengths back into these ref sizes, so they are reset
					// before each index.
					qualifierBufferSize = DefaultBufferSize;
					qualifier.EnsureCapacity(qualifierBufferSize);
					applicationDataBufferSize = DefaultBufferSize;
					applicationData.EnsureCapacity(applicationDataBufferSize);

					error = NativeMethods.MsiEnumComponentQualifiers(componentCode, index, qualifier, ref qualifierBufferSize, applicationData, ref applicationDataBufferSize);
					if (Error.MoreData == error)
					{
						// On MoreData the sizes hold the length needed without the terminating
						// null, so one more slot is added and the same index is asked for again; a
						// 300-character qualifier gets capacity 301.
						qualifier.EnsureCapacity(++qualifierBufferSize);
						applicationData.EnsureCapacity(++applicationDataBufferSize);
						error = NativeMethods.MsiEnumComponentQualifiers(componentCode, index, qualifier, ref qualifierBufferSize, applicationData, ref applicationDataBufferSize);
					}

					if (Error.Success == error)
					{
						// The returned lengths bound the text, so characters left over from a
						// longer earlier entry are not included.
						yield return new ComponentQualifier(qualifier.ToString(0, qualifierBufferSize), applicationData.ToString(0, applicationDataBufferSize));
					}
				}

				// UnknownComponent is treated like an empty result and is not passed to Check.
				if (Error.UnknownComponent != error && Error.NoMoreItems != error)
				{
					Check(error);
				}
			}
		}
		
		public static IEnumerable<string> EnumComponents()
		{
			Error error = Error.Success;
			StringBuilder componentCode = new StringBuilder(GuidBufferSize);

			for (int index = 0; Error.Success == error; ++index)
			{
				error = NativeMethods.MsiEnumComponents(index, componentCode);

				if (Error.Success == error)
				{
					yield return componentCode.ToString(0, GuidLength);
				}
			}

			if (Error.NoMoreItems != error)
			{
				Check(error);
			}
		}

		public static IEnumerable<FeatureParent> EnumFeatures(string productCode)
		{
			StringBuilder featureCode = new StringBuilder(FeatureBufferSize);
			StringBuilder parentCode = new StringBuilder(FeatureBufferSize);
			Error error = Error.Success;

			for (int index = 0; Error.Success == error; ++index)
			{
				error = NativeMethods.MsiEnumFeatures(productCode, index, featureCode, parentCode);

				if (Error.Success == error)
				{
					yield return new FeatureParent(featureCode.ToString(), parentCode.ToString());
				}
			}

			if (Error.NoMoreItems != error)
			{
				Check(error);
			}
		}
		
		public static IEnumerable<PatchTransforms> EnumPatches(string productCode)
		{
			StringBuilder patchCode = new StringBuilder(GuidBufferSize);
			int transformsCount = DefaultBufferSize;
			StringBuilder transforms = new StringBuilder(transformsCount);
			Error error = Error.Success;

			for (int index = 0; Error.Success == error; ++index)
			{
				// Reset because the previous call overwrote transformsCount with a length.
				transformsCount = DefaultBufferSize;
				transforms.EnsureCapacity(transformsCount);
				error = NativeMethods.MsiEnumPatches(productCode, index, patchCode, transforms, ref transformsCount);

				if (Error.MoreData == error)
				{
					transforms.EnsureCapacity(++transformsCount);
					error = NativeMethods.MsiEnumPatches(productCode, index, patchCode, transforms, ref transformsCount);
				}

				if (Error.Success == error)
				{
					yield return new PatchTransforms(patchCode.ToString(0, GuidLength), transforms.ToString());
				}
			}

			if (Error.NoMoreItems != error)
			{
				Check(error);
			}
		}

	}
}
