/*
 * Pins down how activation keys are built and checked. The pieces are GetUniqueKey.derive from a
 * raw device id, PackageSettingService.productKeyFor, DeviceId's stable fallback when no hardware
 * id is usable, and ActivationLogic rejecting codes that do not match a product key.
 */
using System.Security.Cryptography;
using System.Text;
using MireLio.Model.Content;
using MireLio.Util;
using MireLio.Util.Activation;
using Xunit;

namespace DalveRix.Tests.Licence
{
    public class LicenceTests
    {
        static string md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

        [Fact]
        public void deviceKeyIsDerivedFromTheRawDeviceId()
        {
            // The raw id is MD5-hashed as lowercase hex and reversed. Then "App 2027" is appended
            // and the result is hashed again.
            string h = md5(new string(md5("device-1234").Reverse().ToArray()) + "App 2027");
            // In that hash 0, 1 and 5 become z, k and x. It is uppercased, and the 12 characters
            // from index 10 are prefixed with "D", giving 13 characters.
            string expected = "D" + h.Replace("0", "z").Replace("1", "k").Replace("5", "x").ToUpperInvariant().Substring(10, 12);

            Assert.Equal(expected, GetUniqueKey.derive("device-1234", "App", "2027"));
            Assert.NotEqual(expected, GetUniqueKey.derive("device-5678", "App", "2027"));
        }

        [Fact]
        public void productKeyJoinsPackageIdentifierDeviceKeyAndYearDigit()
        {
            var package = new Package { identifier = "PKG", year_version = "2027" };

            // "PKG", the 13-character device key and the last digit of "2027" are joined into the
            // product key.
            Assert.Equal("PKGDAAAAAAAAAAAA7", PackageSettingService.productKeyFor(package, "DAAAAAAAAAAAA"));
            // a 14-character device key already ending in the year digit drops it first
            Assert.Equal("PKGDAAAAAAAAAAAA7", PackageSettingService.productKeyFor(package, "DAAAAAAAAAAAA7"));
        }

        [Fact]
        public void withoutHardwareIdTheDeviceIdFallsBackToOneStableValue()
        {
            string id = DeviceId.getDeviceId();

            Assert.True(DeviceId.isUsableDeviceId(id));
            Assert.Equal(id, DeviceId.getDeviceId());
            // An all-F value is not taken as a usable hardware id.
            Assert.False(DeviceId.isUsableWindowsHardwareId("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF"));
        }

        [Theory]
        [InlineData("A123456789012")]
        [InlineData("123456789012")]
        [InlineData(null)]
        public void aWrongCodeIsNotValidForTheProductKey(string code)
        {
            // A letter-led code, a 12-digit code and null all fail for this product key.
            Assert.False(new ActivationLogic().isCodeValid("PKGDAAAAAAAAAAAA7", code));
        }
    }
}
