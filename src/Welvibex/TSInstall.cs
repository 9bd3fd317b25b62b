using Microsoft.Win32;

namespace Welvibex
{
   // Registers the terminal-server plug-in that initRdp loads (TSPrint) with the current user's Remote Desktop client.
   class TSInstall
   {
      private const string addInRegKey = "HKEY_CURRENT_USER\\Software\\Microsoft\\Terminal Server Client\\Default\\AddIns\\TSPrint";
      private const string addInClassId = "{84799D60-C36E-4F59-BC2D-0EF409A3B021}";
      private FormLogin form;

      public TSInstall(FormLogin form)
      {
         this.form = form;
      }

      public void Install()
      {
         if (Registry.GetValue(addInRegKey, "Name", null) != null)
            return;

         Registry.SetValue(addInRegKey, "Name", addInClassId);
         form.UpdateProgress("TSPrint installed");
      }
   }
}
