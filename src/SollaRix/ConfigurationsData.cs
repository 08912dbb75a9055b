/*
 * Builds a fixed, ordered list of configuration entries for display, grouped under three category
 * names. The constructor adds one item per setting. Each item pairs a display key with a
 * description read by reflection from the matching Settings property, plus the current Settings
 * value, a default value and the value's type. GetDescription does the reflection and returns null
 * when the description can't be found. Items are added category by category, so the collection
 * runs Signature View, then Display Contents, then Miscellaneous.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace SollaRix
{
    /// <summary>
    /// Hides this type from COM clients even if the assembly is COM-visible.
    /// </summary>
    [ComVisible(false)]
    public class ConfigurationsData
    {
        // Helper for accessing field descriptions.
        public string GetDescription<T>(string fieldName)
        {
            // Apparently have to execute this statement first to make next one work...
            typeof(T).GetProperties();
            // GetProperty matches the exact, case-sensitive name among public properties,
            // including static ones, and returns null when none matches.
            var property =
                typeof(T).GetProperty(fieldName);
               
            if (property != null)
            {
                try
                {
                    // GetCustomAttributes returns an empty array when the property has no
                    // DescriptionAttribute, so indexing [0] throws and the catch turns that case
                    // into null.
                    return ((DescriptionAttribute)property.GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description;
                }
                catch
                {
                    return null;
                }
            }   
            return null;
        }

        /// <summary>
        /// The constructor picks categories by index: 0 for signature view items, 1 for display
        /// contents and 2 for everything else.
        /// </summary>
        private readonly string[] _cats = new[] {"Signature View", "Display Contents", "Miscellaneous"};

        /// <summary>
        /// The collection itself is fixed, but its contents can change, and each change raises
        /// notifications for bound views.
        /// </summary>
        public ObservableCollection<ConfiguationItem> ConfigItems { get; } =
            new ObservableCollection<ConfiguationItem>();

        /// <summary>
        /// The description key is the Settings property name and differs from the display key, for
        /// example "ESIBackgrounImageFile" for BackgroundImageFile. The lookup must match that
        /// spelling exactly, or the item's description is null.
        /// </summary>
        public ConfigurationsData()
        {         
            // Signature view category.
            ConfigItems.Add(new ConfiguationItem(_cats[0],
                "BackgroundImageFile", this.GetDescription<Settings>("ESIBackgrounImageFile"),
                Settings.ESIBackgrounImageFile, string.Empty, typeof(Path)));

            // Color defaults are given as color names such as "White" rather than Color values,
            // while the declared type is still System.Drawing.Color.
            ConfigItems.Add(new ConfiguationItem(_cats[0],
                "BackgroundColor", this.GetDescription<Settings>("ESIBackgroundColor"),
                Settings.ESIBackgroundColor, "White", typeof(System.Drawing.Color)));

            ConfigItems.Add(new ConfiguationItem(_cats[0],
                "WatermarkColor", this.GetDescription<Settings>("ESIWaterMarkColor"),
                Settings.ESIWaterMarkColor, "Red", typeof(System.Drawing.Color)));

            ConfigItems.Add(new ConfiguationItem(_cats[0], "SignatureImageFormat", this.GetDescription<Settings>("SignatureImageFormat"),
                Settings.SignatureImageFormat, SigToolESIDeviceGV.SignatureImageFormat.Default, typeof(SigToolESIDeviceGV.SignatureImageFormat)));

            // The default size is built from the ESIDefaults width and height.
            ConfigItems.Add(new ConfiguationItem(_cats[0],
                "SignViewPreferSize", this.GetDescription<Settings>("ESISignViewSize"),
                Settings.ESISignViewSize, new System.Drawing.Size(SigToolESIDeviceGV.ESIDefaults.SignViewWidth, SigToolESIDeviceGV.ESIDefaults.SignViewHeight), typeof(System.Drawing.Size)));

            ConfigItems.Add(new ConfiguationItem(_cats[0], "SignViewResizable",
                this.GetDescription<Settings>("ESISignViewResizable"),
                Settings.ESISignViewResizable, false, typeof(bool)));

            ConfigItems.Add(new ConfiguationItem(_cats[0], "SigningButtonSize",
                this.GetDescription<Settings>("ESISigningButtonSize"),
                Settings.ESISigningButtonSize, SigToolESIDeviceGV.ButtonSize.Default, typeof(SigToolESIDeviceGV.ButtonSize)));

            ConfigItems.Add(new ConfiguationItem(_cats[0], "EnablePreviousNextButtons",
                this.GetDescription<Settings>("ESIPrevNextButtons_Enable"),
                Settings.ESIPrevNextButtons_Enable, true, typeof(bool)));

            ConfigItems.Add(new ConfiguationItem(_cats[0], "SignatureImageZoom",
                this.GetDescription<Settings>("ESISignatureImageZoom"),
                Settings.ESISignatureImageZoom, false, typeof(bool)));

            // The cast makes the default a boxed float, matching typeof(float), rather than a
            // boxed int.
            ConfigItems.Add(new ConfiguationItem(_cats[0], "SignatureImageBorder",
                this.GetDescription<Settings>("ESISignatureImageBorder"),
                Settings.ESISignatureImageBorder, (float)0, typeof(float)));

           

            // Display contents category.
            ConfigItems.Add(new ConfiguationItem(_cats[1],
                "DisplayContentAlign", this.GetDescription<Settings>("ESIDisplayContentAlign"),
                Settings.ESIDisplayContentAlign, System.Drawing.ContentAlignment.TopLeft, typeof(System.Drawing.ContentAlignment)));

            // "Control" and "ControlText" are system color names, so these defaults follow the
            // system theme rather than a fixed color.
            ConfigItems.Add(new ConfiguationItem(_cats[1],
                "DisplayContentBackColor", this.GetDescription<Settings>("ESIDisplayContentBackColor"),
                Settings.ESIDisplayContentBackColor, "Control", typeof(System.Drawing.Color)));

            ConfigItems.Add(new ConfiguationItem(_cats[1],
                "DisplayContentForeColor", this.GetDescription<Settings>("ESIDisplayContentForeColor"),
                Settings.ESIDisplayContentForeColor, "ControlText", typeof(System.Drawing.Color)));

            // The default is a font family name string, although the declared type is
            // System.Drawing.Font.
            ConfigItems.Add(new ConfiguationItem(_cats[1],
                "DisplayContentFontName", this.GetDescription<Settings>("ESIDisplayContentFont"),
                Settings.ESIDisplayContentFont, "Microsoft Sans Serif", typeof(System.Drawing.Font)));
              

            // Misc category
            ConfigItems.Add(new ConfiguationItem(_cats[2], "HostViewRefreshIntervalMS",
                this.GetDescription<Settings>("ImageRefreshInterval"),
                Settings.ImageRefreshInterval, 1000, typeof(int)));

            // Enum-typed items take their default from an enum member, such as ESIMode.Default
            // here.
            ConfigItems.Add(new ConfiguationItem(_cats[2], "ESIMode",
                this.GetDescription<Settings>("ESIMode"),
                Settings.ESIMode, SigToolESIDeviceGV.ESIMode.Default, typeof(SigToolESIDeviceGV.ESIMode)));

            // Display appearance option.
            ConfigItems.Add(new ConfiguationItem(_cats[2], "DisplayAppearance",
                this.GetDescription<Settings>("DisplayAppearance"),
                Settings.DisplayAppearance, SigToolESIDeviceGV.GemViewDisplayIdleAppearance.KeepActive, typeof(SigToolESIDeviceGV.GemViewDisplayIdleAppearance)));
                      
        }
    }
}
