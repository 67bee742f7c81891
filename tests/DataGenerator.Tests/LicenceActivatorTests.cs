using DataGenerator.Resources.Languages;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.Common.Logic;
using Xunit;

namespace DataGenerator.Tests
{
    public class LicenceActivatorTests
    {
        [Fact]
        public void Reload_WithoutActivationOrServer_FallsBackToStandardAndRefusesGatedFeatures()
        {
            LicenceActivator.ReloadLicenceVersion(AppType.DataGenerator);

            Assert.Equal(LicenceVersion.Standard, LicenceActivator.LicenceVersion);
            Assert.Equal(string.Empty, LicenceActivator.LicenceKey);
            Assert.False(LicenceManager.CheckLicence(LicenceManager.DgMissingFkAnalyzers));
        }

        [Fact]
        public void ActivationResult_OfEmptyResponse_IsInvalidWithItsMessage()
        {
            var result = LicenceActivator.GetActivationResult(string.Empty);

            Assert.False(result.IsValid);
            Assert.Equal(Languages.ErrorMissingLicenceActivationResponse, result.Message);
            Assert.Equal(LicenceVersion.Standard, result.LicenceVersion);
        }
    }
}
