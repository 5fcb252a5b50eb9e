using System;
using CyveZo.Fuse.Domain.DomainSupport;
using Xunit;

namespace Fuse.Tests
{
    /// <summary>
    /// 225's domain support: the session validator.
    /// </summary>
    public class DomainTests
    {
        // Built on a session with no side, the validator is the binaural one: the session checks answer, the
        // per-side checks refuse.
        [Fact]
        public void AValidatorWithNoSideChecksTheSession()
        {
            using var validator = new RecursiveSessionValidator(TalrelioTests.FakeSession.With(new()));

            Assert.True(validator.IsSessionValid());
            Assert.Throws<InvalidOperationException>(() => validator.IsActiveProductValid());
        }
    }
}
