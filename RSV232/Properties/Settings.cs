using System.Configuration;

namespace RSV232.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>
        /// Mono writes the settings that were not changed as empty values, so each one is set again
        /// before saving and the next start reads them back.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty property in Properties)
                this[property.Name] = this[property.Name];
            base.Save();
        }
    }
}
