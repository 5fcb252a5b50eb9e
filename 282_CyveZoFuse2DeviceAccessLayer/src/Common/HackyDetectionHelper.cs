using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Fuse2.DeviceAccessLayer.Common;

public static class HackyDetectionHelper
{
	/// <summary>
	/// DetectNodeFor discovers hearing instrument fitting node, by trying to read PID or MiniID. In Fuse 3,
	/// we have to fail out of detect faster, because when we do a command detect it opens and closes communication, which is
	/// extremely slow when its a BLE connection.
	/// </summary>
	public static FittingNetworkNode? DetectNodeFor(Channel channel)
	{
		// Stays null when the channel is null, when no identification item comes back, or when any
		// later step throws. Callers must handle a null node.
		FittingNetworkNode? node = null;

		try
		{
			if (channel is not null)
			{
				var productIdentificationInfo = GetProductIdentificationInfo(channel);
				var productIdentificationItem = productIdentificationInfo.ProductIdentification;
				bool hearingInstrumentFoundOk = productIdentificationInfo.FoundOk;

				if (productIdentificationItem != null)
				{
					node = new FittingNetworkNode(productIdentificationItem)
					{
						OptionsForDevice = productIdentificationItem.OptionsForDevice,
						DateModified = productIdentificationItem.DateModified,
						Side = channel.Side,
						DetectedSide = channel.Side,
					};

					// Extra details are read only when normal product detection succeeded. After
					// the fallback raw read, the node carries only identity, options, date and
					// side.
					if (hearingInstrumentFoundOk)
					{
						PopulateAdditionalInformationOnNode( node, channel );
					}
					// Disposed once the node has been built from it.
					productIdentificationItem.Dispose();
				}
			}
		}
		catch
		{
			//silent catch for incomplete detect, and we catch a failed read here.. this is the minimum viable detect to satisfy the application,
			//sometimes producing missing information is the best we can do. don't report exceptions here.. they don't matter.
		}
		return node;
	}

	/// <summary>
	/// Replaces the options and modified date taken from the product identification with the mini
	/// identification values. It also fills in the addresses, serial number, private label,
	/// configuration and brand.
	/// </summary>
	private static void PopulateAdditionalInformationOnNode(FittingNetworkNode node, Channel channel)
	{
		StorageLayout storageLayout = ReadStorageLayout(channel);
		MiniIdentificationItem miniIdentificationItem = storageLayout.MiniIdentificationItem;
		miniIdentificationItem.Read(channel);

		// steal some values from the MID itself, OK here, because we already have opened
		// communication and didn't cost much extra time to read this far vs just read PID,
		// and both codes PIDs have same interface/fields
		node.OptionsForDevice = (int)miniIdentificationItem.OptionsForDevice;
		node.DateModified = miniIdentificationItem.LastModifiedDate;
		node.PrivateLabel = (int)miniIdentificationItem.PrivateLabel;
		node.SerialNumber = miniIdentificationItem.SerialNumber;
		node.OtherAddress = (FittingNetworkAddress)miniIdentificationItem.OtherNetworkAddress;
		node.Address = (FittingNetworkAddress)miniIdentificationItem.NetworkAddress;
		node.DeviceConfiguration = miniIdentificationItem.DeviceConfiguration;
		node.BrandInfo = miniIdentificationItem.BrandInfo;
	}

	private static (ProductIdentificationItem? ProductIdentification, bool FoundOk) GetProductIdentificationInfo(Channel channel)
	{
		ProductIdentificationItem? productIdentificationItem;
		bool hearingInstrumentFoundOk = false;

		try
		{
			// Any exception from normal detection falls back to a raw read. FoundOk then stays
			// false, so the caller skips the extra reads.
			productIdentificationItem = HearingInstrument.DetectProductIdentification(channel);
			hearingInstrumentFoundOk = true;
		}
		catch
		{
			productIdentificationItem = CreateNewProductIdentificationItem(channel);
		}
		return (productIdentificationItem, hearingInstrumentFoundOk);
	}

	private static ProductIdentificationItem CreateNewProductIdentificationItem(Channel channel)
	{
		var storageIdentifier = StorageIdentifier.FastRead(channel);
		// Default address, used when the storage identifier has no entry in the table below.
		int productAddress = 0x2C000;

		if (_ProductAddressesPerStorageId.ContainsKey(storageIdentifier))
		{
			productAddress = _ProductAddressesPerStorageId[storageIdentifier];
		}

		// Reads 130 bytes. The first 2 are skipped, so 128 bytes are copied into the
		// identification item from offset 0.
		using var fixedSizeLayoutItem = new FixedSizeLayoutItem("ProductIdentificationItem",
			productAddress,
			130,
			true);
		fixedSizeLayoutItem.Read(channel);

		var newProductIdentificationItem = new ProductIdentificationItem();
		newProductIdentificationItem.SetRange(0, fixedSizeLayoutItem.RawData.Skip(2).ToArray());

		// Lets the item process the copied bytes as it would after a normal read.
		newProductIdentificationItem.AfterRead();
		return newProductIdentificationItem;
	}

	private static StorageLayout ReadStorageLayout(Channel channel)
	{
		var storageId = StorageIdentifier.FastRead(channel);

		return Configuration.CreateInstance<StorageLayout>( storageId );
	}

	/// <summary>
	/// Maps each storage identifier to the product identification address. All entries but one use
	/// the same value as the default.
	/// </summary>
	private static readonly Dictionary<Guid, int> _ProductAddressesPerStorageId = new()
	{
		// IconicStorageLayout
		{ new Guid( "{7bac96a2-5b0d-4e7e-b5ca-2632c7b91d6f}" ), 0x2c000 },	// Key, Foundation, Infinity Pro

		{ new Guid( "{6af8a7bd-2f09-4bd0-99a1-09e7bbce0504}" ), 0x2c000 },
		{ new Guid( "{cc408a63-e6ee-4e61-a15e-e78d2ad07d1f}" ), 0x2c000 },

		// FourWindsStorageLayout
		{ new Guid( "{54e0f5d7-0538-441f-b8c0-be6ee56f7f63}" ), 0x2c000 },	// Sunrise

		// HildorStorageLayout
		{ new Guid( "{879f8bfb-7c20-4937-bbcf-ddffb3869ccf}" ), 0x2c000 },	// Zero

		// RuneStorageLayout
		{ new Guid( "{cb995d57-a36c-850b-744f-4f94fcc7cf32}" ), 0x2c000 },	// Marvel Antwerp 2.1
		{ new Guid( "{45b25a78-4f72-4f48-bb24-8a52c654e41e}" ), 0x2c000 },	// Interim Venice

		// SiggeStorageLayout
		{ new Guid( "{9f495ed9-d6a0-4797-9149-91795359847c}" ), 0x3b800 },	// Syrinx
	};
}
