namespace BriteVel.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using BriteVel.Data;
    using BriteVel.Helper;
    using Valdetra.Common.Data;
    using Xunit;

    public class HelperTests
    {
        [Fact]
        public void ParseIntReadsNumbersAndEmptyAsZero()
        {
            Assert.Equal(0, ((string)null).ParseInt());
            Assert.Equal(0, "".ParseInt());
            Assert.Equal(42, " 42 ".ParseInt());
        }

        [Fact]
        public void ExtractInfoReplacesTheEntries()
        {
            var dict = new Dictionary<CryptographicExceptionHandler.eParams, string>
            {
                { CryptographicExceptionHandler.eParams.eMessage, "old" }
            };

            CryptographicExceptionHandler.ExtractInfo(new CryptographicException("bad data"), ref dict);
            Assert.Equal(5, dict.Count);
            Assert.Equal("bad data", dict[CryptographicExceptionHandler.eParams.eMessage]);
            Assert.Equal("", dict[CryptographicExceptionHandler.eParams.eInnerMessage]);

            var inner = new InvalidOperationException("inner cause");
            CryptographicExceptionHandler.ExtractInfo(new CryptographicException("outer", inner), ref dict);
            Assert.Equal(inner.ToString(), dict[CryptographicExceptionHandler.eParams.eInnerMessage]);
        }

        [Fact]
        public void FeatureFlagsOfEachSetGiveTheEnabledFeatures()
        {
            var features = new ProductFeatures();

            features.SetFeatures(new[] { 4 | 64, 0, 2, 1 });
            Assert.Equal(new[] { "Location", "Optimal", "Terrain 3D", "Cables" }, features.EnabledFeatures.Select(f => f.Name));

            features.SetFeatures(new[] { 1 });
            Assert.Empty(features.EnabledFeatures);
        }

        [Fact]
        public void FeatureValuesGiveTheirNames()
        {
            Assert.Equal(new[] { "Survey", "Terrain Track" }, ProductFeatures.GetFeatureNames(new[] { 1032, 5, 1512 }));
        }

        [Fact]
        public void ServerLicenseGoesThroughJson()
        {
            var licence = ServerLicense.ParseJson("");
            licence.NumOfSeats = 3;
            licence.OfflineNodes = new[] { new ServerNode { ExpiryDate = new DateTime(2030, 1, 2) } };

            var back = ServerLicense.ParseJson(licence.ToJson());

            Assert.Equal(3, back.NumOfSeats);
            Assert.Equal(new DateTime(2030, 1, 2), back.OfflineNodes.Single().ExpiryDate);
        }
    }
}
