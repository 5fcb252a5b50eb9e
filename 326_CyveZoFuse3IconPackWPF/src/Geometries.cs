/*
 * Exposes a set of named icon shapes as WPF Geometry values, held in static properties of one
 * static class. XAML can reach one with the x:Static markup extension, and C# code with an
 * ordinary member access such as Geometries.BellGeometry. Each property has a public getter and a
 * private setter, so values can be read anywhere but assigned only inside the class. The
 * properties share no state and need no call order: each is read on its own, and the static class
 * can be neither instantiated nor subclassed.
 */
namespace CyveZo.Fuse3.IconPack.WPF
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Markup;

    /// <summary>
    /// The geometries wpf class.
    /// </summary>
    public static class Geometries
    {
		/// <summary>
		/// Every member below has this same form: a static auto-property of type Geometry with a
		/// private setter. Because the class is static, each property holds one value for the whole
		/// process, shared by every window and control that reads it, not one per instance.
		/// </summary>
		public static Geometry AccessoryOneGeometry { get; private set; }
		public static Geometry AccessoryOneFilledGeometry { get; private set; }
		public static Geometry AccessoryTwoGeometry { get; private set; }
		public static Geometry AccessoryTwoFilledGeometry { get; private set; }
		public static Geometry AllAroundGeometry { get; private set; }
		public static Geometry AllAroundInCircleGeometry { get; private set; }
		/// <summary>
		/// Many shapes come in families that share a base name and differ only by suffix, such as
		/// ArrowDown, ArrowDownInCircle and ArrowDownInFilledCircle. Each variant is a separate
		/// property with its own value, so nothing links siblings, and changing one leaves the
		/// others unchanged.
		/// </summary>
		public static Geometry ArrowDownGeometry { get; private set; }
		public static Geometry ArrowDownInCircleGeometry { get; private set; }
		public static Geometry ArrowDownInFilledCircleGeometry { get; private set; }
		public static Geometry ArrowLeftGeometry { get; private set; }
		public static Geometry ArrowLeftInCircleGeometry { get; private set; }
		public static Geometry ArrowLeftInFilledCircleGeometry { get; private set; }
		public static Geometry ArrowRightGeometry { get; private set; }
		public static Geometry ArrowRightInCircleGeometry { get; private set; }
		public static Geometry ArrowRightInFilledCircleGeometry { get; private set; }
		public static Geometry ArrowUpGeometry { get; private set; }
		public static Geometry ArrowUpInCircleGeometry { get; private set; }
		public static Geometry ArrowUpInFilledCircleGeometry { get; private set; }
		public static Geometry AttachmentGeometry { get; private set; }
		public static Geometry AudioJackGeometry { get; private set; }
		public static Geometry AudioJackFilledGeometry { get; private set; }
		public static Geometry BatteryChargedGeometry { get; private set; }
		public static Geometry BatteryChargingGeometry { get; private set; }
		public static Geometry BatteryEmptyGeometry { get; private set; }
		public static Geometry BatteryFullGeometry { get; private set; }
		public static Geometry BatteryLowGeometry { get; private set; }
		public static Geometry BellGeometry { get; private set; }
		public static Geometry BiModalLeftInstrumentGeometry { get; private set; }
		public static Geometry BiModalRightInstrumentGeometry { get; private set; }
		public static Geometry BirdGeometry { get; private set; }
		public static Geometry BluetoothGeometry { get; private set; }
		public static Geometry CalendarGeometry { get; private set; }
		public static Geometry CalendarNumberGeometry { get; private set; }
		public static Geometry CameraGeometry { get; private set; }
		public static Geometry CameraFilledGeometry { get; private set; }
		public static Geometry CameraOffGeometry { get; private set; }
		public static Geometry CameraOnGeometry { get; private set; }
		public static Geometry CancelGeometry { get; private set; }
		public static Geometry CarGeometry { get; private set; }
		public static Geometry CaretDownGeometry { get; private set; }
		public static Geometry CaretLeftGeometry { get; private set; }
		public static Geometry CaretRightGeometry { get; private set; }
		public static Geometry CaretUpGeometry { get; private set; }
		public static Geometry CarFilledGeometry { get; private set; }
		/// <summary>
		/// Members are ordered mostly by plain string comparison of their names. So ChartSymbol1 is
		/// followed by ChartSymbol10 through ChartSymbol19, and only then by ChartSymbol2 and
		/// ChartSymbol20. Declaration order has no effect at runtime, and a repeated name is
		/// rejected by the compiler wherever it appears.
		/// </summary>
		public static Geometry ChartSymbol1Geometry { get; private set; }
		public static Geometry ChartSymbol10Geometry { get; private set; }
		public static Geometry ChartSymbol11Geometry { get; private set; }
		public static Geometry ChartSymbol12Geometry { get; private set; }
		public static Geometry ChartSymbol13Geometry { get; private set; }
		public static Geometry ChartSymbol14Geometry { get; private set; }
		public static Geometry ChartSymbol15Geometry { get; private set; }
		public static Geometry ChartSymbol16Geometry { get; private set; }
		public static Geometry ChartSymbol17Geometry { get; private set; }
		public static Geometry ChartSymbol18Geometry { get; private set; }
		public static Geometry ChartSymbol19Geometry { get; private set; }
		public static Geometry ChartSymbol2Geometry { get; private set; }
		public static Geometry ChartSymbol20Geometry { get; private set; }
		public static Geometry ChartSymbol3Geometry { get; private set; }
		public static Geometry ChartSymbol4Geometry { get; private set; }
		public static Geometry ChartSymbol5Geometry { get; private set; }
		public static Geometry ChartSymbol6Geometry { get; private set; }
		public static Geometry ChartSymbol7Geometry { get; private set; }
		public static Geometry ChartSymbol8Geometry { get; private set; }
		public static Geometry ChartSymbol9Geometry { get; private set; }
		public static Geometry ChatBubbleGeometry { get; private set; }
		public static Geometry ChatBubbleReplyingGeometry { get; private set; }
		public static Geometry CheckListGeometry { get; private set; }
		public static Geometry ChatNotificationGeometry { get; private set; }
		public static Geometry CheckMarkGeometry { get; private set; }
		public static Geometry CheckMarkInCircleGeometry { get; private set; }
		public static Geometry CheckMarkInFilledCircleGeometry { get; private set; }
		public static Geometry CircleGeometry { get; private set; }
		public static Geometry CircleFilledGeometry { get; private set; }
		public static Geometry ClientGeometry { get; private set; }
		public static Geometry ClientInCircleGeometry { get; private set; }
		public static Geometry ClockGeometry { get; private set; }
		public static Geometry ClockFilledGeometry { get; private set; }
		public static Geometry CloseSignInCircleGeometry { get; private set; }
		public static Geometry CloseSignInFilledCircleGeometry { get; private set; }
		public static Geometry CloudGeometry { get; private set; }
		public static Geometry CloudAdditionGeometry { get; private set; }
		public static Geometry CloudDownloadGeometry { get; private set; }
		public static Geometry CloudSyncingGeometry { get; private set; }
		public static Geometry CloudToolsGeometry { get; private set; }
		public static Geometry CloudUploadGeometry { get; private set; }
		/// <summary>
		/// Property names are the public contract. XAML written as {x:Static
		/// local:Geometries.CloudWithHIGeometry} and C# callers both depend on the exact spelling,
		/// so renaming or removing a member breaks every such reference.
		/// </summary>
		public static Geometry CloudWithHIGeometry { get; private set; }
		public static Geometry CallanoGeometry { get; private set; }
		public static Geometry CallanoBAHAGeometry { get; private set; }
		public static Geometry ComputerGeometry { get; private set; }
		public static Geometry CrosBiCrosLeftPersonGeometry { get; private set; }
		public static Geometry CrosBiCrosRightPersonGeometry { get; private set; }
		public static Geometry CrosBiCrosLeftIconPersonGeometry { get; private set; }
		public static Geometry CrosBiCrosRightIconPersonGeometry { get; private set; }
		public static Geometry DoctorGeometry { get; private set; }
		public static Geometry DogGeometry { get; private set; }
		public static Geometry DownloadGeometry { get; private set; }
		public static Geometry EarConnectedGeometry { get; private set; }
		public static Geometry EarConnectedSmallGeometry { get; private set; }
		public static Geometry EarFilledWithDoubleArrowGeometry { get; private set; }
		public static Geometry EarLeftGeometry { get; private set; }
		public static Geometry EarRightGeometry { get; private set; }
		public static Geometry EarWithDoubleArrowGeometry { get; private set; }
		public static Geometry EarWithSingleArrowGeometry { get; private set; }
		public static Geometry EditGeometry { get; private set; }
		public static Geometry EnvironmentTestGeometry { get; private set; }
		public static Geometry ExpandGeometry { get; private set; }
		public static Geometry ExplanationPointGeometry { get; private set; }
		public static Geometry FastForwardGeometry { get; private set; }
		public static Geometry FastForwardFilledGeometry { get; private set; }
		public static Geometry FastForwardInCircleGeometry { get; private set; }
		public static Geometry FastForwardInFilledCircleGeometry { get; private set; }
		public static Geometry FlagGeometry { get; private set; }
		public static Geometry FolderGeometry { get; private set; }
		public static Geometry GraphGeometry { get; private set; }
		public static Geometry GraphBarGeometry { get; private set; }
		public static Geometry GraphLineGeometry { get; private set; }
		public static Geometry GraphPieGeometry { get; private set; }
		public static Geometry GraphWithFilledCirclesGeometry { get; private set; }
		public static Geometry GridGeometry { get; private set; }
		public static Geometry HamburgerMenuGeometry { get; private set; }
		public static Geometry HeadGeometry { get; private set; }
		public static Geometry HeadphonesGeometry { get; private set; }
		public static Geometry HiAndDatabaseGeometry { get; private set; }
		public static Geometry HiConnectedGeometry { get; private set; }
		public static Geometry HiFamilyGeometry { get; private set; }
		public static Geometry HiFilledGeometry { get; private set; }
		public static Geometry HiInformationGeometry { get; private set; }
		public static Geometry HiLeftGeometry { get; private set; }
		public static Geometry HiRightGeometry { get; private set; }
		public static Geometry HiOTCLeftGeometry { get; private set; }
		public static Geometry HiOTCRightGeometry { get; private set; }
		public static Geometry HiRieFlexLeftGeometry { get; private set; }
		public static Geometry HiRieFlexRightGeometry { get; private set; }
		public static Geometry HomeGeometry { get; private set; }
		public static Geometry HornGeometry { get; private set; }
		public static Geometry InformationNotificationCircleGeometry { get; private set; }
		public static Geometry InformationNotificationFilledCircleGeometry { get; private set; }
		/// <summary>
		/// A Geometry carries only shape, with no brush, stroke or size of its own. Code that shows
		/// one of these, for instance as the Data of a Path, supplies fill, stroke and stretch
		/// itself, so the same property can be drawn at any size or colour.
		/// </summary>
		public static Geometry LEDLongGeometry { get; private set; }
		public static Geometry LEDMediumGeometry { get; private set; }
		public static Geometry LEDShortGeometry { get; private set; }
		public static Geometry LEDNormalStartGeometry { get; private set; }
		public static Geometry LEDFlightModeGeometry { get; private set; }
		public static Geometry LEDStreamerGeometry { get; private set; }
		public static Geometry LEDLowBatteryGeometry { get; private set; }
		public static Geometry LEDProgram1Geometry { get; private set; }
		public static Geometry LEDProgram2Geometry { get; private set; }
		public static Geometry LEDProgram3Geometry { get; private set; }
		public static Geometry LEDProgram4Geometry { get; private set; }
		public static Geometry LEDVolumeLimitGeometry { get; private set; }
		public static Geometry LEDVolumeUpDownGeometry { get; private set; }
		public static Geometry LinkedGeometry { get; private set; }
		public static Geometry ListGeometry { get; private set; }
		public static Geometry LocationArrowGeometry { get; private set; }
		public static Geometry LocationMapGeometry { get; private set; }
		public static Geometry LocationPinGeometry { get; private set; }
		public static Geometry LocationPinFilledGeometry { get; private set; }
		public static Geometry LockedGeometry { get; private set; }
		public static Geometry MailAddGeometry { get; private set; }
		public static Geometry MailDownloadGeometry { get; private set; }
		public static Geometry MailReadGeometry { get; private set; }
		/// <summary>
		/// Geometry derives from Freezable. WPF lets an unfrozen Freezable be used only on the
		/// thread that owns it, while a frozen one is read-only and can be shared across threads.
		/// Since these static values are reachable from any thread, whether a given value is frozen
		/// decides whether a second UI thread may use it.
		/// </summary>
		public static Geometry MailRecievedGeometry { get; private set; }
		public static Geometry MailSentGeometry { get; private set; }
		public static Geometry MailTimeGeometry { get; private set; }
		public static Geometry MailUnreadGeometry { get; private set; }
		public static Geometry MailUploadGeometry { get; private set; }
		public static Geometry MailUrgentGeometry { get; private set; }
		public static Geometry ManufacturerGeometry { get; private set; }
		public static Geometry MicOffGeometry { get; private set; }
		public static Geometry MicOnGeometry { get; private set; }
		public static Geometry MicrophoneOffGeometry { get; private set; }
		public static Geometry MicrophoneOnGeometry { get; private set; }
		public static Geometry MinusSignGeometry { get; private set; }
		public static Geometry MinusSignInCircleGeometry { get; private set; }
		public static Geometry MinusSignInFilledCircleGeometry { get; private set; }
		public static Geometry MotorcycleGeometry { get; private set; }
		public static Geometry NotConnectedGeometry { get; private set; }
		public static Geometry NotificationNumberInCircleGeometry { get; private set; }
		public static Geometry NotificationNumberInFilledCircleGeometry { get; private set; }
		public static Geometry PageEditGeometry { get; private set; }
		public static Geometry PageNewGeometry { get; private set; }
		public static Geometry PauseGeometry { get; private set; }
		public static Geometry PauseFilledGeometry { get; private set; }
		public static Geometry PauseInFilledCircleGeometry { get; private set; }
		public static Geometry PauseSignInCircleGeometry { get; private set; }
		public static Geometry PencilGeometry { get; private set; }
		public static Geometry PhoneGeometry { get; private set; }
		public static Geometry PhoneFilledGeometry { get; private set; }
		public static Geometry PhoneHangUpGeometry { get; private set; }
		public static Geometry PhoneMobileGeometry { get; private set; }
		public static Geometry PhoneMobileFilledGeometry { get; private set; }
		public static Geometry PhoneMobileInformationGeometry { get; private set; }
		public static Geometry PhoneMobileInformationFilledGeometry { get; private set; }
		public static Geometry PhoneRingingGeometry { get; private set; }
		public static Geometry PianoGeometry { get; private set; }
		public static Geometry PlayGeometry { get; private set; }
		public static Geometry PlayFilledGeometry { get; private set; }
		public static Geometry PlayInCircleGeometry { get; private set; }
		public static Geometry PlayInFilledCircleGeometry { get; private set; }
		public static Geometry PlusSignGeometry { get; private set; }
		public static Geometry PlusSignInCircleGeometry { get; private set; }
		public static Geometry PlusSignInFilledCircleGeometry { get; private set; }
		public static Geometry PowerGeometry { get; private set; }
		public static Geometry PreviewGeometry { get; private set; }
		public static Geometry PrintGeometry { get; private set; }
		/// <summary>
		/// Reading any of these properties is a plain static getter with no side effects and no
		/// locking. It returns the object last assigned, and the same instance on every read until
		/// it is assigned again, so all readers share one object.
		/// </summary>
		public static Geometry PushToSelectGeometry { get; private set; }
		public static Geometry QuestionMarkInCircleGeometry { get; private set; }
		public static Geometry QuestionMarkInFilledCircleGeometry { get; private set; }
		public static Geometry RefreshGeometry { get; private set; }
		public static Geometry RepeatGeometry { get; private set; }
		public static Geometry RevertGeometry { get; private set; }
		public static Geometry RewindGeometry { get; private set; }
		public static Geometry RewindFilledGeometry { get; private set; }
		public static Geometry RewindInCircleGeometry { get; private set; }
		public static Geometry RewindInFilledCircleGeometry { get; private set; }
		public static Geometry RibbonGeometry { get; private set; }
		public static Geometry SearchGeometry { get; private set; }
		public static Geometry SendArrowGeometry { get; private set; }
		public static Geometry SendArrowInCircleGeometry { get; private set; }
		public static Geometry SettingsWheelGeometry { get; private set; }
		public static Geometry ShowAllWindowsGeometry { get; private set; }
		public static Geometry ShrinkGeometry { get; private set; }
		public static Geometry SliderDoubleHorizontalGeometry { get; private set; }
		public static Geometry SliderHorizontalGeometry { get; private set; }
		public static Geometry SliderHorizontalOpenCirclesGeometry { get; private set; }
		public static Geometry SliderSingleHorizontalGeometry { get; private set; }
		public static Geometry SliderTrippleHorizontalGeometry { get; private set; }
		public static Geometry SliderVerticalGeometry { get; private set; }
		/// <summary>
		/// Nothing in the class raises StaticPropertyChanged or any other change notification. A
		/// binding or x:Static reference to one of these properties therefore reads its value when
		/// evaluated and does not follow a later assignment made through the private setter.
		/// </summary>
		public static Geometry SoundVariation1Geometry { get; private set; }
		public static Geometry SoundVariation2Geometry { get; private set; }
		public static Geometry SoundVariation3Geometry { get; private set; }
		public static Geometry SoundVariation4Geometry { get; private set; }
		public static Geometry SoundWaveGeometry { get; private set; }
		public static Geometry StarGeometry { get; private set; }
		public static Geometry StarFilledGeometry { get; private set; }
		public static Geometry StopGeometry { get; private set; }
		public static Geometry StopFilledGeometry { get; private set; }
		public static Geometry StopInCircleGeometry { get; private set; }
		public static Geometry StopInFilledCircleGeometry { get; private set; }
		public static Geometry SwitchGeometry { get; private set; }
		public static Geometry SyncingGeometry { get; private set; }
		public static Geometry TagGeometry { get; private set; }
		public static Geometry TalkingGeometry { get; private set; }
		public static Geometry TargetGeometry { get; private set; }
		public static Geometry TimerGeometry { get; private set; }
		public static Geometry ToolsWrenchGeometry { get; private set; }
		public static Geometry TrashGeometry { get; private set; }
		public static Geometry TsgBeachSurfGeometry { get; private set; }
		public static Geometry TsgBreakingWavesGeometry { get; private set; }
		public static Geometry TsgCalmingWavesGeometry { get; private set; }
		public static Geometry TsgOceanGeometry { get; private set; }
		public static Geometry TsgShorelineGeometry { get; private set; }
		public static Geometry TsgWaterCreekGeometry { get; private set; }
		public static Geometry TvGeometry { get; private set; }
		public static Geometry TvAndSpeakerGeometry { get; private set; }
		public static Geometry TvAndSpeakerFilledGeometry { get; private set; }
		public static Geometry UnlinkedGeometry { get; private set; }
		public static Geometry UnlockedGeometry { get; private set; }
		public static Geometry UploadGeometry { get; private set; }
		public static Geometry USBGeometry { get; private set; }
		public static Geometry VideoGeometry { get; private set; }
		public static Geometry VolumeDownGeometry { get; private set; }
		public static Geometry VolumeDownFilledGeometry { get; private set; }
		/// <summary>
		/// Because the setter is private, a consumer that needs a different or modified shape must
		/// build its own Geometry instead of replacing the shared one. This keeps one window from
		/// silently changing icons drawn in another.
		/// </summary>
		public static Geometry VolumeLevelsGeometry { get; private set; }
		public static Geometry VolumeOffGeometry { get; private set; }
		public static Geometry VolumeOffFilledGeometry { get; private set; }
		public static Geometry VolumeOnGeometry { get; private set; }
		public static Geometry VolumeOnFilledGeometry { get; private set; }
		public static Geometry VolumeUpGeometry { get; private set; }
		public static Geometry VolumeUpFilledGeometry { get; private set; }
		public static Geometry WarningInCircleGeometry { get; private set; }
		public static Geometry WarningInFilledCircleGeometry { get; private set; }
		public static Geometry WarningInTriangleGeometry { get; private set; }
		public static Geometry WatchGeometry { get; private set; }
		public static Geometry WatchFilledGeometry { get; private set; }
		public static Geometry WaterGeometry { get; private set; }
		public static Geometry WhisperingGeometry { get; private set; }
		public static Geometry WifiGeometry { get; private set; }
		public static Geometry XGeometry { get; private set; }
		public static Geometry ZoomInGeometry { get; private set; }
		public static Geometry ZoomNoneActualSizeGeometry { get; private set; }
		/// <summary>
		/// A new icon is added as another property of this same form: type Geometry, static, with a
		/// private setter. It is then read the same way as the others, and its name becomes part of
		/// the contract described above.
		/// </summary>
		public static Geometry ZoomOutGeometry { get; private set; }
    }
}
