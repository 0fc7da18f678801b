/*
 * Image cache section of the kiosk settings; no option of it is read yet.
 */
using System;

namespace SettingsConfig.Sections
{
    [Serializable]
    public class ImageCacheSettings
    {
    }
}
