/*
 * Holds the user-scoped AllowMultiSession setting, false until set, behind one synchronized shared
 * instance; a new value lasts across runs only after Save.
 */
using System.Configuration;

namespace Welvibex.Properties
{
   internal sealed class Settings : ApplicationSettingsBase
   {
      private static Settings defaultInstance = (Settings)Synchronized(new Settings());

      public static Settings Default
      {
         get { return defaultInstance; }
      }

      [UserScopedSetting]
      [DefaultSettingValue("False")]
      public bool AllowMultiSession
      {
         get { return (bool)this["AllowMultiSession"]; }
         set { this["AllowMultiSession"] = value; }
      }
   }
}
