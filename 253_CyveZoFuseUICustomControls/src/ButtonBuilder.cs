/*
 * Turns a flags value of MessageBoxButtonOptions into an ordered list of ButtonWrapper objects for
 * a message box. Each build walks the fixed _Buttons order and keeps every option that shares a
 * bit with the requested flags. Standard captions come from the string service through
 * _RetrieveButtonNames. The second overload also takes custom captions and a mask of disabled
 * buttons. At most one button in the result is marked as the default, chosen by the requested
 * default action or else by position.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.UI.CustomControls
{
    internal class ButtonBuilder
    {
        #region Constructor
        /// <summary>
        /// Takes the string service from ConfigMan.Instance.StrServiceManager, so a null there
        /// makes the chained constructor throw ArgumentNullException.
        /// </summary>
        public ButtonBuilder()
            : this(ConfigMan.Instance.StrServiceManager) { }
        #endregion Constructor

        #region Variables

        /// <summary>
        /// Holds six delegates, one per standard option, each fetching its caption when invoked, so
        /// the string service is queried at build time rather than at construction. CustomAction1,
        /// 2 and 3 have no entry.
        /// </summary>
        private Dictionary<MessageBoxButtonOptions, Func<ObjectName>> _RetrieveButtonNames;
        /// <summary>
        /// Sets the order of every returned list and so decides which button becomes the default
        /// when none is requested.
        /// </summary>
        private MessageBoxButtonOptions[] _Buttons = new MessageBoxButtonOptions[]
         {
             MessageBoxButtonOptions.OK,
             MessageBoxButtonOptions.Cancel,
             MessageBoxButtonOptions.No,
             MessageBoxButtonOptions.Yes,
             MessageBoxButtonOptions.Retry,
             MessageBoxButtonOptions.Continue,
             MessageBoxButtonOptions.CustomAction1,
             MessageBoxButtonOptions.CustomAction2,
             MessageBoxButtonOptions.CustomAction3
         };
        private IStringServiceManager _StringService;
        #endregion Variables

        #region Constructor
        internal ButtonBuilder(IStringServiceManager stringService)
        {
            if (stringService == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }

            _StringService = stringService;

            // Filled only after _StringService is assigned, although the lambdas read it only when
            // they run during a build.
            _RetrieveButtonNames = new Dictionary<MessageBoxButtonOptions, Func<ObjectName>>()
              {
                  { MessageBoxButtonOptions.OK, () => RetrieveButtonName("843") },
                  { MessageBoxButtonOptions.Cancel, () => RetrieveButtonName("2199")},
                  { MessageBoxButtonOptions.No, () => RetrieveButtonName("4135")},
                  { MessageBoxButtonOptions.Yes, () => RetrieveButtonName("4137")},
                  { MessageBoxButtonOptions.Retry, () => RetrieveButtonName("4164")},
                  { MessageBoxButtonOptions.Continue, () => RetrieveButtonName("841")},
              };
        }
        #endregion Constructor

        #region public methods

        /// <summary>
        /// Builds only standard buttons and leaves IsEnabled untouched. For example, OK|Cancel with
        /// defaultAction Cancel yields [OK, Cancel] with Cancel marked default.
        /// </summary>
        public IList<ButtonWrapper> BuildButtons(MessageBoxButtonOptions buttonOptions, MessageBoxButtonOptions? defaultAction)
        {
            List<ButtonWrapper> buttons = new List<ButtonWrapper>();

            for (int i = 0; i < _Buttons.Length; i++)
            {
                MessageBoxButtonOptions button = _Buttons[i];

                if (IsButtonRequested(buttonOptions, button))
                {
                    // Custom buttons have no entry in _RetrieveButtonNames, so requesting
                    // CustomAction1, 2 or 3 through this overload throws KeyNotFoundException; use
                    // the overload that takes custom captions.
                    ButtonWrapper buttonWrapper = new ButtonWrapper() { Action = button, Name = _RetrieveButtonNames[button]() };
                    buttons.Add(buttonWrapper);
                }
            }

            Func<ButtonWrapper, bool> defaultButtonCondition;
            if (defaultAction.HasValue)
            {
                defaultButtonCondition = (buttonWrapper) => buttonWrapper.Action == defaultAction.Value;
            }
            else
            {
                // With no default requested, the first built button in _Buttons order becomes the
                // default, e.g. OK when OK and Cancel are both asked for.
                defaultButtonCondition = (buttonWrapper) => true;
            }

            // Returns null when no button was built (buttonOptions sharing no bit with _Buttons)
            // or when defaultAction names a button that was not requested; in both cases no button
            // is marked default.
            ButtonWrapper defaultButtonWrapper = buttons.FirstOrDefault(defaultButtonCondition);
            if (defaultButtonWrapper != null)
            {
                defaultButtonWrapper.IsDefault = true;
            }

            return buttons;
        }

        /// <summary>
        /// Same walk and default rule as the first overload, but custom actions take their captions
        /// from customButtonsStrings and every button gets IsEnabled set explicitly.
        /// </summary>
        public IList<ButtonWrapper> BuildButtons(MessageBoxButtonOptions buttonOptions, List<ObjectName> customButtonsStrings, MessageBoxButtonOptions? defaultAction, MessageBoxButtonOptions? disabledButtons)
        {
            List<ButtonWrapper> buttons = new List<ButtonWrapper>();

            for (int i = 0; i < _Buttons.Length; i++)
            {
                MessageBoxButtonOptions button = _Buttons[i];

                if (IsButtonRequested(buttonOptions, button))
                {
                    ObjectName buttonName = null;
                    switch (button)
                    {
                        // Custom captions are taken by position: index 0, 1 and 2 belong to
                        // CustomAction1, 2 and 3. A missing or too short list leaves the caption
                        // null while the button is still built.
                        case MessageBoxButtonOptions.CustomAction1:
                            if (customButtonsStrings != null && customButtonsStrings.Count > 0)
                                buttonName = customButtonsStrings[0];
                            break;
                        case MessageBoxButtonOptions.CustomAction2:
                            if (customButtonsStrings != null && customButtonsStrings.Count > 1)
                                buttonName = customButtonsStrings[1];
                            break;
                        case MessageBoxButtonOptions.CustomAction3:
                            if (customButtonsStrings != null && customButtonsStrings.Count > 2)
                                buttonName = customButtonsStrings[2];
                            break;
                        default:
                            // Standard buttons still use the string service here, so the custom
                            // list only affects the three custom actions.
                            buttonName = _RetrieveButtonNames[button]();
                            break;
                    }
                    ButtonWrapper buttonWrapper = new ButtonWrapper() { Action = button, Name = buttonName };
                    // A button is disabled when it shares any bit with the mask. For example,
                    // buttons OK|Cancel with disabledButtons Cancel|No give OK enabled and Cancel
                    // disabled; a null mask enables everything.
                    if (disabledButtons.HasValue && (disabledButtons.Value & button) > 0)
                    {
                        buttonWrapper.IsEnabled = false;
                    }
                    else
                    {
                        buttonWrapper.IsEnabled = true;
                    }
                    buttons.Add(buttonWrapper);
                }
            }

            Func<ButtonWrapper, bool> defaultButtonCondition;
            if (defaultAction.HasValue)
            {
                defaultButtonCondition = (buttonWrapper) => buttonWrapper.Action == defaultAction.Value;
            }
            else
            {
                // A disabled button can still become the default here, since this condition
                // ignores IsEnabled.
                defaultButtonCondition = (buttonWrapper) => true;
            }

            ButtonWrapper defaultButtonWrapper = buttons.FirstOrDefault(defaultButtonCondition);
            if (defaultButtonWrapper != null)
            {
                defaultButtonWrapper.IsDefault = true;
            }

            return buttons;
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// No caching: every call goes back to the string service.
        /// </summary>
        private ObjectName RetrieveButtonName(string stringId)
        {
            return _StringService.GetString(stringId);
        }

        /// <summary>
        /// True when key and requested share at least one bit. For example, requested OK|Cancel and
        /// key Yes give a bitwise AND of zero, so Yes is skipped, assuming the flags occupy
        /// distinct bits.
        /// </summary>
        private static bool IsButtonRequested(MessageBoxButtonOptions requested, MessageBoxButtonOptions key)
        {
            return (key & requested) > 0;
        }

        #endregion private methods
    }
}
