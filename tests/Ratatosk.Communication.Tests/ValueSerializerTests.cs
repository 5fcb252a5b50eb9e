using System;
using System.Collections.Generic;
using System.Threading;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.ResourceManaging;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    public class ValueSerializerTests
    {
        [Fact]
        public void ArraysPairsAndDictionariesRoundTripThroughTheirSerializers()
        {
            var matrix = new short[,] { { 1, -2 }, { 3, 4 } };
            var matrixSerializer = ValueSerializer.CreateSerializer(typeof(short[,]));
            var text = matrixSerializer.Serialize(matrix);
            Assert.Equal("{{1,-2},{3,4}}", text);
            Assert.Equal(matrix, (short[,])matrixSerializer.Deserialize(text));

            var bytes = (byte[])ValueSerializer.CreateSerializer(typeof(byte[])).Deserialize("{1,2,255}");
            Assert.Equal(new byte[] { 1, 2, 255 }, bytes);

            var pairs = new[] { new Pair<int, double>(1, 2.5), new Pair<int, double>(3, -1) };
            var pairArraySerializer = ValueSerializer.CreateSerializer(typeof(Pair<int, double>[]));
            Assert.Equal(pairs, (Pair<int, double>[])pairArraySerializer.Deserialize(pairArraySerializer.Serialize(pairs)));

            var dictionarySerializer = new DictionarySerializer<int, int>();
            var dictionary = new Dictionary<int, int> { { 1, 10 }, { 2, 20 } };
            Assert.Equal(dictionary, dictionarySerializer.FromString(dictionarySerializer.ToString(dictionary)));
        }

        [Fact]
        public void AVersionWithBuildAndRevisionRoundTrips()
        {
            var serializer = ValueSerializer.CreateSerializer(typeof(Version));
            Assert.Equal(new Version(1, 2, 3, 4), serializer.Deserialize(serializer.Serialize(new Version(1, 2, 3, 4))));
        }

        [Fact]
        public void ANamedMutexLeftByADeadHolderIsFreeAgainOnceItsNextOwnerDisposesIt()
        {
            var name = "Ratatosk.Tests." + Guid.NewGuid().ToString("N");
            var holder = new Thread(() => new Mutex(false, name).WaitOne());
            holder.Start();
            holder.Join();

            var abandoned = new DesktopWaitOnMutex(name);
            abandoned.SafeWaitOne(TimeSpan.FromSeconds(5));
            abandoned.Dispose();

            Exception error = null;
            var next = new Thread(() =>
            {
                try
                {
                    using var mutex = new DesktopWaitOnMutex(name);
                    mutex.SafeWaitOne(TimeSpan.FromSeconds(1));
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            next.Start();
            next.Join();
            Assert.Null(error);
        }

        [Fact]
        public void MalformedTextIsRejected()
        {
            Assert.Throws<FormatException>(() => ValueSerializer.CreateSerializer(typeof(int[])).Deserialize("1,2"));
            Assert.Throws<FormatException>(() => ValueSerializer.CreateSerializer(typeof(int[,])).Deserialize("{{1,2},{3}}"));
            Assert.Throws<FormatException>(() => new PairSerializer<int, int>().FromString("(1; 2; 3)"));
        }

        [Fact]
        public void RegisteredSettingsAreReadPerAssemblyWithDefaultsForMissingOrBadValues()
        {
            RatatoskConfiguration.RegisterSettings("Tests.Settings.Assembly", new[] { ("Timeout", "7"), ("Name", "x") });

            Assert.Equal(7, RatatoskConfiguration.TryGetSetting("Tests.Settings.Assembly", "Timeout", 5));
            Assert.Equal(5, RatatoskConfiguration.TryGetSetting("Tests.Settings.Assembly", "Missing", 5));
            Assert.Equal(5, RatatoskConfiguration.TryGetSetting("Tests.Settings.Assembly", "Name", 5));
            Assert.Equal(5, RatatoskConfiguration.TryGetSetting("No.Such.Assembly", "Timeout", 5));
            Assert.Throws<CyveZo.Ratatosk.Exceptions.ConfigurationErrorsException>(() => RatatoskConfiguration.RegisterSettings("tests.settings.ASSEMBLY", new[] { ("a", "b") }));
        }
    }
}
