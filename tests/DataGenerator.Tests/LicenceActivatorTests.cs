using DataGenerator.Resources.Languages;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.Common.Logic;
using SharedComponents.DataContainers.Common;
using System.Security.Cryptography;
using Xunit;

namespace DataGenerator.Tests
{
    public class LicenceActivatorTests
    {
        [Fact]
        public void Reload_WithoutActivationOrServer_FallsBackToStandardAndRefusesGatedFeatures()
        {
            // With no stored activation and no server, reloading ends at Standard with an empty
            // key. Gated features are then refused.
            LicenceActivator.ReloadLicenceVersion(AppType.DataGenerator);

            Assert.Equal(LicenceVersion.Standard, LicenceActivator.LicenceVersion);
            Assert.Equal(string.Empty, LicenceActivator.LicenceKey);
            Assert.False(LicenceManager.CheckLicence(LicenceManager.DgMissingFkAnalyzers));
        }

        [Fact]
        public void ActivationResult_OfEmptyResponse_IsInvalidWithItsMessage()
        {
            // An empty response is invalid, carries the missing-response message and stays at
            // Standard.
            var result = LicenceActivator.GetActivationResult(string.Empty);

            Assert.False(result.IsValid);
            Assert.Equal(Languages.ErrorMissingLicenceActivationResponse, result.Message);
            Assert.Equal(LicenceVersion.Standard, result.LicenceVersion);
        }

        [Fact]
        public void ActivationResult_OfADonorResult_PlainOrEncoded_IsRefused()
        {
            // A result serialized as plain JSON, and the same JSON in Base64, must both be
            // rejected with a CryptographicException. An unencrypted response is never taken as an
            // activation.
            string donor = Newtonsoft.Json.JsonConvert.SerializeObject(new ActivationResultEntity(LicenceVersion.Donor) { IsValid = true });

            Assert.ThrowsAny<CryptographicException>(() => LicenceActivator.GetActivationResult(donor));
            Assert.ThrowsAny<CryptographicException>(() => LicenceActivator.GetActivationResult(System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(donor))));
        }
    }
}
