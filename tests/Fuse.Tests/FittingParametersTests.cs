using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.UI.FittingControls.ViewModels;
using Xunit;

namespace Fuse.Tests
{
    /// <summary>
    /// The target rule's parameter window (256): closed without a result, its edits go back.
    /// </summary>
    public class FittingParametersTests
    {
        private static PreferenceEnum Gender()
        {
            var gender = new PreferenceEnum();
            foreach (var id in new[] { "Unknown", "Male", "Female" })
                gender.Values.Add(new PreferenceValue { ID = id, Name = new ObjectName(0, id) });
            gender.Value = gender.Values[1];
            return gender;
        }

        [Fact]
        public void TheSessionsOrThePreferencesParametersAreRolledBack()
        {
            var gender = Gender();
            var session = TalrelioTests.FakeSession.With(new() { ["FindPreference"] = args => (string)args[0] == "Gender" ? gender : null });

            var properties = new FittingRuleProperties(session);
            Assert.Equal(NAL_NL2_Gender.Male, properties.Gender);
            var opened = new FittingRuleParameterValues(session, ParameterSource.Session, properties);
            properties.Gender = NAL_NL2_Gender.Female;
            properties.Channels = 12;
            opened.Restore();
            Assert.Equal(NAL_NL2_Gender.Male, properties.Gender);
            Assert.Equal((short)-1, properties.Channels);

            var preferences = new FittingRuleParameterValues(session, ParameterSource.Preference, null);
            Assert.Equal(new[] { "Gender" }, new List<string>(preferences.Preferences.Keys));
            gender.Value = gender.Values[2];
            preferences.Restore();
            Assert.Equal("Male", gender.Value.ID);
        }
    }
}
