/*
 * Builds the display label for one program slot as a list of ObjectName fragments. The label is a
 * header, then a colon separator, then the environment names of the connected right and left
 * slots. The header is a numbered program label, or an auto-program label that changes when either
 * slot's AutoProgramType is "Magnet". SetProgramName assembles the list and calls
 * GetEnvironmentName for each side, which folds in tsgName when the environment's TSG features are
 * on. IsProgram and SlotLocation must be set before SetProgramName runs, because they steer the
 * header.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Cyvezo.Fuse.UI.Popups.Models.AutoRelate
{
    public class AutoRelateProgram : DependencyObject
    {
        private const string COLON = ":";
        private const string BAR = "|";
        private const string SPACE = " ";
        private const string PLUS = "+";

        #region Properties
        public static readonly DependencyProperty IsSourceProgramProperty = DependencyProperty.Register("IsSourceProgram", typeof(bool), typeof(AutoRelateProgram));
        public static readonly DependencyProperty IsDestinationProgramProperty = DependencyProperty.Register("IsDestinationProgram", typeof(bool), typeof(AutoRelateProgram));
        public static readonly DependencyProperty ProgramNameProperty = DependencyProperty.Register("ProgramName", typeof(ObservableCollection<ObjectName>), typeof(AutoRelateProgram));
        /// <summary>
        /// These are plain fields, not dependency properties, so changing them raises no
        /// notification; only ProgramName, rebuilt by SetProgramName, updates bound views.
        /// </summary>
        public int SlotLocation;
        public bool HasLeftProgram;
        public bool HasRightProgram;
        public bool IsProgram;
        #endregion Properties

        #region PublicProperteis
        public bool IsSourceProgram
        {
            get { return (bool)GetValue(IsSourceProgramProperty); }
            set { SetValue(IsSourceProgramProperty, value); }
        }

        public bool IsDestinationProgram
        {
            get { return (bool)GetValue(IsDestinationProgramProperty); }
            set { SetValue(IsDestinationProgramProperty, value); }
        }

        public int DisplayIndex { get; set; }

        public ObservableCollection<ObjectName> ProgramName
        {
            get { return (ObservableCollection<ObjectName>)GetValue(ProgramNameProperty); }
            set { SetValue(ProgramNameProperty, value); }
        }
        #endregion PublicProperteis

        #region Constructor
        public AutoRelateProgram(){ }
        #endregion Constructor

        #region PublicMethods
        public void SetProgramName(IStringServiceManager stringServiceManager, CyveZo.Fuse.Domain.ProgramSlot rightslot, CyveZo.Fuse.Domain.ProgramSlot leftslot, bool isRightConnected, bool isLeftConnected, ObjectName tsgName)
        {
            // A new collection replaces the old one on every call instead of clearing it, so the
            // dependency property value changes and bindings pick up the new list.
            this.ProgramName = new ObservableCollection<ObjectName>();
            if (this.IsProgram)
            {
                this.ProgramName.Add(stringServiceManager.GetString("2908"));
                // Example: SlotLocation 3 adds the fragment " 3" after the localized label.
                this.ProgramName.Add(new ObjectName(-1, SPACE + this.SlotLocation));
            }
            else
            {
                bool isMagnetProgram = false;
                // Either side being "Magnet" is enough; a null slot simply skips its check.
                if ((rightslot != null && rightslot.AutoProgramType == "Magnet") || (leftslot != null && leftslot.AutoProgramType == "Magnet"))
                    isMagnetProgram = true;

                this.ProgramName.Add(isMagnetProgram ? stringServiceManager.GetString("6968") : stringServiceManager.GetString("3787"));
            }
            this.ProgramName.Add(new ObjectName(-1, SPACE + COLON + SPACE)); //Colon

            ObjectName rightEnvName = null;
            ObjectName leftEnvName = null;

            // A side contributes a name only when it is connected and has a slot; otherwise its
            // name stays null and is left out below.
            if (isRightConnected && rightslot != null)
            {
                rightEnvName = GetEnvironmentName(stringServiceManager, rightslot.CurrentEnvironment, tsgName);
            }
            if (isLeftConnected && leftslot != null)
            {
                leftEnvName = GetEnvironmentName(stringServiceManager, leftslot.CurrentEnvironment, tsgName);
            }

            // Right comes before left. Example: right "Quiet" and left "Music" give "Quiet |
            // Music", while both "Quiet" give one "Quiet", since equal StringValue text collapses
            // to a single fragment. If neither side resolves, the label ends at the colon
            // separator.
            if (rightEnvName != null && leftEnvName != null)
            {
                if (rightEnvName.StringValue != leftEnvName.StringValue)
                {
                    this.ProgramName.Add(rightEnvName);
                    this.ProgramName.Add(new ObjectName(-1, SPACE + BAR + SPACE));  //Bar
                    this.ProgramName.Add(leftEnvName);
                }
                else
                {
                    this.ProgramName.Add(rightEnvName);
                }
            }
            else if (rightEnvName != null)
            {
                this.ProgramName.Add(rightEnvName);
            }
            else if (leftEnvName != null)
            {
                this.ProgramName.Add(leftEnvName);
            }
        }

        /// <summary>
        /// A null environment yields the string looked up with key "232". If TSG.Enabled and
        /// TSG.MicEnabled are both true, the result is a new fragment joining tsgName's text, " + "
        /// and environment.Name. With TSG enabled and no mic, the tsgName instance itself is
        /// returned; otherwise the result is environment.Name.
        /// </summary>
        private ObjectName GetEnvironmentName(IStringServiceManager stringServiceManager, CyveZo.Fuse.Domain.Environment environment, ObjectName tsgName)
        {
            ObjectName envName;

            if (environment != null)
            {
                envName = new ObjectName(-1, string.Empty);
                // ContainsFeatureWithId guards the indexer lookup, but the Value must then hold a
                // bool or the cast throws; tsgName must be non-null whenever TSG is enabled.
                if (environment.ContainsFeatureWithId("TSG.Enabled") && (bool)environment.Features["TSG.Enabled"].Value)
                {
                    if (environment.ContainsFeatureWithId("TSG.MicEnabled") && (bool)environment.Features["TSG.MicEnabled"].Value)
                    {
                        envName.StringValue = tsgName.StringValue + SPACE + PLUS + SPACE + environment.Name;
                    }
                    else
                    {
                        envName = tsgName;
                    }
                }
                else
                {
                    envName = environment.Name;
                }
            }
            else
            {
                envName = stringServiceManager.GetString("232");
            }
            return envName;
        }
        #endregion PublicMethods
    }
}
