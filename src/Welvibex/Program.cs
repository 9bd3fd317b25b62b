using System;
using System.Windows.Forms;

namespace Welvibex
{
   static class Program
   {
      [STAThread]
      static void Main()
      {
         Application.Run(new FormLogin());
      }
   }
}
