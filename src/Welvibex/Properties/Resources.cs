/*
 * Reads the transparent logo bitmap by name through one shared ResourceManager over the assembly's
 * Welvibex.Properties.Resources resources.
 */
using System.Drawing;
using System.Resources;

namespace Welvibex.Properties
{
   internal class Resources
   {
      private static ResourceManager resourceMan = new ResourceManager("Welvibex.Properties.Resources", typeof(Resources).Assembly);

      internal static Bitmap Ralretro_logo_Transparent
      {
         get { return (Bitmap)resourceMan.GetObject("Ralretro_logo_Transparent"); }
      }
   }
}
