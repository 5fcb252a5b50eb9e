/*
 * Builds a configured IRemDeviceService for one of two REM driver types, from a file configuration
 * and an IMC client given at construction. The current ear side, set through Side, decides which
 * calibration data each device reads. The FreeFit device uses a namespaced XML element and the
 * AuricalPlus device uses a per-ear file, so Side must be set before GetRemDeviceService is
 * called. Unknown driver types and failed AuricalPlus construction both return null.
 */
using System;
using System.IO;
using System.Xml.Linq;
using PrileNor;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl;
using CyveZo.Fuse.Library.RealEarMeasurement.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands;
using CyveZo.Fuse.Library.RealEarMeasurement.FreeFitImpl;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Assembly
{
	/// <summary>
	/// Behavior for assembling a properly configured remdriverwrapper.
	/// </summary>
	public class RemServiceAssembler
	{
		private const string FREE_FIT_LEFT_TAG = "TubeCalibrationLeft";
		private const string FREE_FIT_RIGHT_TAG = "TubeCalibrationRight";
		private const string FREE_FIT_CAL_TAG = "TubeCalibration";
		/// <summary>
		/// This namespace is combined with one of the three tags above to form the element name
		/// that FreeFitCalibrationDao searches for.
		/// </summary>
		private const string FREE_FIT_NAMESPACE = "Jalvetro.Suite.Plugin.Rem.Data.Configuration";

		private readonly ArgumentValidator _Validator = new ArgumentValidator();
		private readonly IMCClientCtrl _ImcClient;
		private readonly RemFileConfiguration _Configuration;
		/// <summary>
		/// The side starts as the left ear, and the setter leaves it unchanged when given NO_EARS.
		/// </summary>
		private EarSide _Side = EarSide.LEFT_EAR;
		public EarSide Side
		{
			get { return _Side; }
			set { SetEarPath(value); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RemServiceAssembler"/> class.
		/// </summary>
		public RemServiceAssembler(RemFileConfiguration configuration, IMCClientCtrl client)
		{
			_Validator.VerifyNonNull(configuration);
			_Validator.VerifyNonNull(client);

			// The assembler keeps a RemFileConfiguration built from the argument instead of
			// holding the caller's instance.
			_Configuration = new RemFileConfiguration(configuration);
			_ImcClient = client;
		}

		/// <summary>
		/// Gets the rem device service.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns>The assembled rem device service.</returns>
		public IRemDeviceService GetRemDeviceService(RemDriverType type)
		{
			switch (type)
			{
				case RemDriverType.AuricalPlus:
					return BuildAuricalPlusDevice();
				case RemDriverType.FreeFitAurical:
					return BuildFreeFitDevice();
				default:
					return null;
			}
		}

		private IRemDeviceService BuildFreeFitDevice()
		{
			VerifyOrThrow();

			var provider = new CommandSequenceProvider(new MeasurementSequenceFactory(Side, 650));
			string freeFitKey;
			switch (Side)
			{
				case EarSide.LEFT_EAR:
					freeFitKey = FREE_FIT_LEFT_TAG;
					break;
				case EarSide.RIGHT_EAR:
					freeFitKey = FREE_FIT_RIGHT_TAG;
					break;
				case EarSide.BOTH_EARS:
					freeFitKey = FREE_FIT_CAL_TAG;
					break;
				default:
					// This branch is not reached for NO_EARS, because SetEarPath never stores it.
					throw new ArgumentOutOfRangeException();
			}

			// If the XML can't be loaded, the DAO gets an empty document, finds no element and
			// returns Measurement.Null. That makes the device's GetSavedData return
			// SweepData.Null.
			var dao = new FreeFitCalibrationDao(CreateXmlDocument(), (XNamespace)FREE_FIT_NAMESPACE + freeFitKey);

			// The device starts with a SweepListener, and each PerformMeasurement swaps it for the
			// listener its mode needs.
			return new FreeFitDeviceServiceImpl(_ImcClient,
													provider,
													new SweepListener(_ImcClient))
			{
				CalibrationDao = dao
			};
		}

		/// <summary>
		/// Builds the auricalplus device.
		/// </summary>
		/// <returns></returns>
		private IRemDeviceService BuildAuricalPlusDevice()
		{
			VerifyOrThrow();

			// Any side other than LEFT_EAR, including BOTH_EARS, reads the right-ear file. An
			// exception from the driver, repository or file DAO constructors is swallowed and
			// turned into a null service.
			try
			{
				var driver = new AuricalDriver(new RhDriverWrapper(), new RemDriverWrapper());

				return new AuricalServiceImpl(
					new AuricalDataRepository(
						new AuricalFileDao(new FileInfo(Side == EarSide.LEFT_EAR ?
							_Configuration.AuricalLeftEarFile :
							_Configuration.AuricalRightEarFile))), driver);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Sets the ear path.
		/// </summary>
		/// <param name="target">The target.</param>
		private void SetEarPath(EarSide target)
		{
			if (target != EarSide.NO_EARS)
				_Side = target;
		}

		private XDocument CreateXmlDocument()
		{
			try
			{
				return XDocument.Load(_Configuration.FreeFitWizardConfigPath);
			}
			catch (Exception)
			{
				return new XDocument();
			}
		}

		/// <summary>
		/// This is called outside the try block in BuildAuricalPlusDevice, so anything it throws
		/// reaches the caller instead of becoming null.
		/// </summary>
		private void VerifyOrThrow()
		{
			_Validator.VerifyNonNull(_Configuration, "Cannot construct device services with null file configuration");
			_Validator.VerifyNonNull(_ImcClient, "Cannot construct device service with null IMC client.");
		}
	}
}
