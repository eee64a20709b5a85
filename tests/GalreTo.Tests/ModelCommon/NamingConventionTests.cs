using System;
using GalreTo.Model.Naming;
using Xunit;

namespace GalreTo.Tests.ModelCommon
{
    // The naming conventions turn a base name into the names their callers ask for
    // (without a project, so no format pattern of the project applies).
    public class NamingConventionTests
    {
        [Fact]
        public void ConventionsShapeTheBaseName()
        {
            Assert.Equal("CustomerOrder", BaseNamingConvention.GetName(new BaseNamingConvention(), "CustomerOrder"));
            Assert.Equal("customerorder", BaseNamingConvention.GetName(new LowerCaseNamingConvention(), "CustomerOrder"));
            Assert.Equal("CUSTOMERORDER", BaseNamingConvention.GetName(new UpperCaseNamingConvention(), "CustomerOrder"));
            Assert.Null(BaseNamingConvention.GetName(new UpperCaseNamingConvention(), null));
            Assert.Throws<ArgumentNullException>(() => BaseNamingConvention.GetName(null, "CustomerOrder"));
        }
    }
}
