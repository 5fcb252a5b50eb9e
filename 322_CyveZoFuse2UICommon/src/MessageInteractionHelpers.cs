using System.Collections.Generic;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using Newtonsoft.Json;
using Prism.Ioc;

namespace CyveZo.Fuse2.UICommon;

/// <summary>
///     Temporary hack to allow message notifications to allow opting out
///     forever, rather than the session based version that used to exist in Fuse 2 2.*
///     and didn't really make logical sense.
/// </summary>
public static class MessageInteractionHelpers
{
    public static bool GetDisplayMessage(string interactionID)
    {
        // A null or empty ID cannot be opted out, so the message is always shown.
        bool shouldDisplay = string.IsNullOrEmpty(interactionID);
        if (shouldDisplay is false)
        {
            IPreferenceService preferenceService = ContainerLocator.Container.Resolve<IPreferenceService>();
            // Without a preference service, messages fall back to being shown.
            shouldDisplay = preferenceService is null;
            if (shouldDisplay is false)
            {
                // The preference value is a JSON array of the interaction IDs the user chose never
                // to see again, such as ["A","B"].
                Preference dontShowAgainPreference = preferenceService.GetPreference("DoNotShowAgainMessages");

                string value = dontShowAgainPreference?.Value;

                shouldDisplay = string.IsNullOrEmpty(value);
                if (shouldDisplay is false)
                {
                    List<string> interactionIDs = JsonConvert.DeserializeObject<List<string>>(value);
                    // A value that deserialises to null would throw here.
                    shouldDisplay = interactionIDs.Contains(interactionID) is false;
                }
            }
        }

        return shouldDisplay;
    }

    public static void SetDisplayMessage(string interactionID, bool doNotShowValue)
    {
        if (string.IsNullOrEmpty(interactionID) is false)
        {
            IPreferenceService preferenceService = ContainerLocator.Container.Resolve<IPreferenceService>();
            if (preferenceService is not null)
            {
                Preference dontShowAgainPreference = preferenceService.GetPreference("DoNotShowAgainMessages");
                // The preference is created on first opt-out, starting with an empty value so that
                // the list below begins empty.
                if (dontShowAgainPreference == null)
                {
                    dontShowAgainPreference = new Preference
                                              {
                                                  Id = "DoNotShowAgainMessages",
                                                  NameId = new NameID
                                                           {
                                                               DefaultValue = "DoNotShowAgainMessages"
                                                           },
                                                  Value = string.Empty,
                                                  Type = "String"
                                              };

                    preferenceService.AddPreference(dontShowAgainPreference);
                }

                string preferenceValue = dontShowAgainPreference.Value;

                var alreadySetToDoNotShowAgain = false;

                var interactionIDs = new List<string>();
                if (string.IsNullOrEmpty(preferenceValue) is false)
                {
                    interactionIDs.AddRange(JsonConvert.DeserializeObject<List<string>>(preferenceValue));
                    alreadySetToDoNotShowAgain = interactionIDs.Contains(interactionID);
                }

                // Saving happens only when the requested state differs, so repeated calls with the
                // same value do not write.
                if (alreadySetToDoNotShowAgain != doNotShowValue)
                {
                    if (doNotShowValue)
                    {
                        interactionIDs.Add(interactionID);
                    }
                    else
                    {
                        interactionIDs.Remove(interactionID);
                    }

                    preferenceValue = JsonConvert.SerializeObject(interactionIDs);

                    // Setting the edit value of the preference because it hasn't been saved.
                    // The Value will be changed after the preference has actually been saved. This is meant to avoid writing
                    // to file too often.
                    dontShowAgainPreference.EditValue = preferenceValue;

                    // This syntax is to make sure that this call will not conflict with any
                    // other possible awaits on this entire same object. Otherwise flooding
                    // it could cause weird hanging issues.
                    preferenceService.SavePreferences(new[]
                                                      {
                                                          dontShowAgainPreference
                                                      }).ContinueWith(task =>
                    {
                        // Value is committed only after the save completes; until then, readers of
                        // Value still see the old list.
                        dontShowAgainPreference.Value = preferenceValue;
                    }).Await();
                }
            }
        }
    }
}
