using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI;
using CyveZo.Fuse2.Pediatrics;
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.Pediatrics.ViewModels;
using CyveZo.Fuse2.Pediatrics.ViewModels.Interfaces;
using CyveZo.Fuse2.UndoRedoService;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using DRANOZA.Fitting.Preferences;
using Prism.Ioc;
using Prism.Regions;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// The pediatric RECD/REUG pages (PediatricsModule, 304): found in the program's module catalog, their
    /// view models built through the module's and the program's registrations, and a side's measurement
    /// condition taken from the pediatric preferences of its measurement type; a child's session takes its
    /// age group's preferences.
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class PediatricsTests
    {
        private static IContainerProvider Registrations(IPreferenceService preferences = null)
        {
            var registry = SessionScreensTests.ProgramRegistrations();
            registry.RegisterSingleton<IUndoRedoService, UndoRedoService>();
            registry.RegisterInstance(Fake.Of<IRegionManager>());
            if (preferences != null)
                registry.RegisterInstance(preferences);
            new PediatricsModule(null, null, CyveZoLogger.Instance, null, null).RegisterTypes(registry);
            return ContainerLocator.Container;
        }

        [Fact]
        public void ThePediatricsModuleShipsAndBuildsItsPages()
        {
            ModuleCatalogTests.Shipped(typeof(PediatricsModule));

            var container = Registrations();
            var page = container.Resolve<IPediatricsMeasurementsViewModel>();
            Assert.IsType<PediatricsContext>(page.PediatricsRegionContext);

            // The RECD page: a side for each ear and the centre, each side with its chart, fields,
            // options and conditions; the page hands its context and type down.
            var recd = Assert.IsType<RECDViewModel>(container.Resolve<IRECDViewModel>());
            Assert.NotSame(recd.RightRECDREUGSideViewModel, recd.LeftRECDREUGSideViewModel);
            var right = Assert.IsType<RECDREUGSideViewModel>(recd.RightRECDREUGSideViewModel);
            Assert.IsType<ChartViewModel>(right.ChartViewModel);
            Assert.IsType<MeasurementFieldsViewModel>(right.MeasurementFieldsViewModel);
            Assert.IsType<OptionsViewModel>(right.OptionsViewModel);
            Assert.IsType<ConditionsViewModel>(right.ConditionsViewModel);
            Assert.IsType<REUGViewModel>(container.Resolve<IREUGViewModel>());
            Assert.IsType<AudiogramFittingRuleDataViewModel>(container.Resolve<IAudiogramFittingRuleDataViewModel>());
            Assert.IsType<DSLv5ABRCorrectionsViewModel>(container.Resolve<IDSLv5ABRCorrectionsViewModel>());
        }

        [Fact]
        public void ASidesConditionComesFromItsMeasurementTypesPreferences()
        {
            var recdInputs = new PreferenceRealEarInputs
            {
                DefaultAcousticTransformProcedure = Acoustic_Transform_Procedures.HA2_TIP,
                AcousticTransformProcedures = new List<IPreferenceAcousticTransformProcedures>
                {
                    new PreferenceAcousticTransformProcedures { AcousticTransformProcedure = Acoustic_Transform_Procedures.HA1_TIP, StringID = "1" },
                    new PreferenceAcousticTransformProcedures { AcousticTransformProcedure = Acoustic_Transform_Procedures.HA2_TIP, StringID = "2" },
                },
            };
            var preferences = Fake.Of<IPreferenceService>(new()
            {
                ["get_PediatricsPreferences"] = _ => new PediatricsPreferences { PreferenceRECDInputs = recdInputs, PreferenceREUGInputs = null },
            });
            var container = Registrations(preferences);
            var context = container.Resolve<IPediatricsContext>();
            context.SetRealEarMeasurementData(new RealEarMeasurementData(EarSide.Right, RemDataType.RECD) { Transducer = Acoustic_Transform_Procedures.None });

            IConditionsViewModel Side(EarSide side, RemDataType type)
            {
                var conditions = container.Resolve<IConditionsViewModel>();
                conditions.SideREMType = new SideREMType(side, type);
                conditions.RegionContext = context;
                conditions.Initialize();
                return conditions;
            }

            // RECD offers its preferences' procedures, the preferred one chosen; REUG has none, so
            // it takes the session's own fallback.
            var recd = Side(EarSide.Right, RemDataType.RECD);
            Assert.Equal(new[] { Acoustic_Transform_Procedures.HA1_TIP, Acoustic_Transform_Procedures.HA2_TIP }, recd.Conditions.Select(c => c.Value));
            Assert.Equal(Acoustic_Transform_Procedures.HA2_TIP, recd.SelectedCondition);
            var reug = Side(EarSide.Right, RemDataType.REUG);
            Assert.Null(reug.Conditions);
            Assert.Equal(Acoustic_Transform_Procedures.REUG, reug.SelectedCondition);

            // A choice is kept in the side's data and wins over the preference next time; the other
            // ear, with no data, still starts from the preference.
            recd.SelectedCondition = Acoustic_Transform_Procedures.HA1_TIP;
            Assert.Equal(Acoustic_Transform_Procedures.HA1_TIP, Side(EarSide.Right, RemDataType.RECD).SelectedCondition);
            Assert.Equal(Acoustic_Transform_Procedures.HA2_TIP, Side(EarSide.Left, RemDataType.RECD).SelectedCondition);
        }

        [Fact]
        public async Task AChildsSessionTakesThePediatricPreferencesAndAnAdultsTheStandardOnes()
        {
            // The start's ConfigMan with the preferences that ship (as ConfigManTests) and their target
            // rules, the market's pediatric switch added; then RegistrationState's framework and its session.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            JALLERIXBackgroundService.Initialize(null);
            var configMan = (ConfigMan)Activator.CreateInstance(typeof(ConfigMan), nonPublic: true);
            await JALLERIXBackgroundService.ExecutePhase1();
            await JALLERIXBackgroundService.GetTask("InitializeConfigMan");
            var preferences = configMan.PreferenceServiceNew;
            preferences.AddPreference(new Preference { Id = "FittingRulesPediatricsJallerix", Value = "1" });
            preferences.PediatricsPreferences = new PediatricsPreferences
            {
                PreferenceAudiogramInputs = new PreferenceAudiogramInputs
                {
                    DefaultMeasurementMethod = MeasurementMethod.ABRToneBurst,
                    PreferenceMeasurementMethods = new List<IPreferenceMeasurementMethod>
                    {
                        new PreferenceMeasurementMethod { MeasurementMethod = MeasurementMethod.PureToneAudiometry, DefaultTransducer = Transducer.TDH_HEADPHONE },
                        new PreferenceMeasurementMethod { MeasurementMethod = MeasurementMethod.ABRToneBurst, DefaultTransducer = Transducer.ABR_TIP, DefaultAudiometricMeasurement = AudiometricMeasurement.dbnHL },
                    },
                },
            };
            var framework = new FittingFrameWorkAPI(configMan);
            framework.CreateEssentialHandlers(configMan, CyveZoLogger.Instance);
            var session = (ISession)typeof(FittingFrameWorkAPI).GetProperty("Session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(framework);

            // As the host's load sets the patient and then its age group, and the next fit its rule.
            void Load(int years)
            {
                framework.SessionProperties.Patient = new Patient { BirthDate = DateTime.Today.AddYears(-years) };
                session.InitializeIsPediatric();
                session.InitializePediatricsPreferences();
                session.FittingRuleManager.InitializeDefaultTargetRule(null);
            }

            Load(40);
            Assert.False(framework.SessionProperties.IsPediatricFitting);
            Assert.Equal(("NalNl2", false), (session.TargetRule.Id, session.TargetRule.IsCustom));
            Assert.Equal(Transducer.Undefined, session.AudiogramTransducer);

            // A child: the pediatric rule, and the audiogram's method with that method's transducer and unit.
            Load(3);
            Assert.True(framework.SessionProperties.IsPediatricFitting);
            Assert.Equal(("NalPediatric", false), (session.TargetRule?.Id, session.TargetRule?.IsCustom));
            Assert.Equal((MeasurementMethod.ABRToneBurst, Transducer.ABR_TIP, AudiometricMeasurement.dbnHL), (session.AudiogramMeasurementMethod, session.AudiogramTransducer, session.AudiogramMeasuredIn));
        }
    }
}
