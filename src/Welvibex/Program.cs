using System;
using System.Windows.Forms;

namespace Welvibex
{
   static class Program
   {
      [STAThread]
      static void Main()
      {
         // Under Mono, web-service calls made on a thread with a Windows Forms synchronization context can hang.
         WindowsFormsSynchronizationContext.AutoInstall = false;
         Application.Run(new FormLogin());
      }
   }
}
