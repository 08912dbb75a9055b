using System.Linq;
using SollaRix;
using Xunit;

namespace SigToolESIDeviceGV.Tests
{
    public class ConfigurationsDataTests
    {
        [Fact]
        public void EachSettingIsListedWithItsDescriptionCurrentValueAndDefault()
        {
            var data = new ConfigurationsData();

            Assert.Equal(17, data.ConfigItems.Count);
            var zoom = data.ConfigItems.Single(i => i.Name == "SignatureImageZoom");
            Assert.Equal("Signature View", zoom.Category);
            Assert.False(string.IsNullOrEmpty(zoom.Description));
            Assert.Equal(Settings.ESISignatureImageZoom, zoom.CurrentValue);
            Assert.Equal(false, zoom.DefaultValue);
            Assert.Equal(typeof(bool), zoom.ValueType);
            Assert.All(data.ConfigItems, i => Assert.False(string.IsNullOrEmpty(i.Description), i.Name));
        }

        [Fact]
        public void ASettingNameWithoutADescriptionGivesNull()
        {
            var data = new ConfigurationsData();

            Assert.Null(data.GetDescription<Settings>("NoSuchSetting"));
        }
    }
}
