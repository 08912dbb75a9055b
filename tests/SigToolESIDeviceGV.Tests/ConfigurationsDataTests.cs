/*
 * Checks ConfigurationsData against the registry. With SignatureImageZoom set to "2" through a
 * RegistryValues scope, the list must hold 17 settings, report that one as true, and give each
 * setting a non-empty description, using the setting's name as the failure message. GetDescription
 * of a name it does not know must give null.
 */
using System.Linq;
using SollaRix;
using Xunit;

namespace SigToolESIDeviceGV.Tests
{
    public class ConfigurationsDataTests
    {
        [Fact]
        public void EachSettingIsListedWithItsDescriptionAndTheRegistrysCurrentValue()
        {
            using (new RegistryValues().SetEsi("SignatureImageZoom", "2"))
            {
                var data = new ConfigurationsData();

                Assert.Equal(17, data.ConfigItems.Count);
                Assert.Equal(true, data.ConfigItems.Single(i => i.Name == "SignatureImageZoom").CurrentValue);
                Assert.All(data.ConfigItems, i => Assert.False(string.IsNullOrEmpty(i.Description), i.Name));
            }
        }

        [Fact]
        public void ASettingNameWithoutADescriptionGivesNull()
        {
            var data = new ConfigurationsData();

            Assert.Null(data.GetDescription<Settings>("NoSuchSetting"));
        }
    }
}
