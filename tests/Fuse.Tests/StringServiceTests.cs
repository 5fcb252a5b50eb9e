using System.IO;
using System.Linq;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using Xunit;

namespace Fuse.Tests
{
    public class StringServiceTests
    {
        // The string service over a French XLF of the given unit, in a folder of its own.
        private static StringServiceManager French(string unit, out string dir)
        {
            dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "fr.xlf"),
                "<xliff version=\"1.2\" xmlns=\"urn:oasis:names:tc:xliff:document:1.2\"><file><body>" + unit + "</body></file></xliff>");
            var service = new StringServiceManager { Language = "fr" };
            service.SetDataPath(dir);
            return service;
        }

        // The translation window's save: a translated unit is written to the language's XLF and read back.
        [Fact]
        public void TranslatedStringIsSavedToTheLanguageFile()
        {
            var service = French("<trans-unit id=\"12\"><source>Hello</source></trans-unit>", out string dir);
            Assert.Equal("needs-translation", service.GetAllStrings().Single().State);

            Assert.True(service.TranslateString("12", "Bonjour"));
            Assert.True(service.Save());

            var reread = new StringServiceManager { Language = "fr" };
            reread.SetDataPath(dir);
            var unit = reread.GetAllStrings().Single();
            Assert.Equal(("Hello", "Bonjour", "translated"), (unit.OriginalString, unit.StringValue, unit.State));
        }

        private static class ControlStrings
        {
            public const string Title = "12";
            public const string Missing = "99";
        }

        // A control's strings through 264's UIStrings: a known id gives its translation, an id the language lacks
        // comes back as itself with id -1, a name the control never declared gives nothing.
        [Fact]
        public void AControlStringIsLookedUpByIdAndAMissingIdComesBackAsItself()
        {
            var service = French("<trans-unit id=\"12\"><source>Hello</source><target>Bonjour</target></trans-unit>", out _);
            var strings = new UIStrings(service, new[] { typeof(ControlStrings) });

            Assert.Equal((12L, "Bonjour"), (strings["Title"].StringID, strings["Title"].StringValue));
            Assert.Equal((-1L, "99"), (strings["Missing"].StringID, strings["Missing"].StringValue));
            Assert.Equal("STRING 99 NOT FOUND.", service.GetStringValueByID("99"));
            Assert.Null(strings["Other"]);
        }
    }
}
