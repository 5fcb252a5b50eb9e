using System;
using System.Collections.Generic;
using System.Reflection;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Tsg.Models;
using CyveZo.Fuse.UI.Tsg.ViewModels;
using Xunit;
using static Fuse.Tests.TalrelioTests;

namespace Fuse.Tests
{
    /// <summary>
    /// 267's TSG side over its side model, the feature service answering from a table.
    /// </summary>
    public class TsgTests
    {
        public class Fake<T> : DispatchProxy
        {
            public Dictionary<string, Func<object[], object>> Answers = new();

            public static T With(Dictionary<string, Func<object[], object>> answers)
            {
                var fake = DispatchProxy.Create<T, Fake<T>>();
                ((Fake<T>)(object)fake).Answers = answers;
                return fake;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (Answers.TryGetValue(method.Name, out var answer))
                    return answer(args);
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        [Fact]
        public void ASideWritesItsNoiseLevelWithinItsLimits()
        {
            var written = new List<object>();
            var service = Fake<ITsgFeatureService>.With(new() { ["SetFeatureValue"] = a => { written.Add(a[2]); return null; } });
            var model = new SideTsgModel(FakeSession.With(new()), service, Fake<IFeatureSynchronizer>.With(new()), EarSide.RIGHT_EAR);
            var side = new SideTsgViewModel(null, model) { Maximum = 90, UpperCap = 80 };

            side.NoiseLevel = 95;
            side.NoiseLevel = -5;
            side.NoiseLevel = 42.6;

            Assert.Equal(new object[] { 80, 0, 43 }, written);
        }
    }
}
