/*
 * Swapping the operands reverses StartTime's natural order; reading StartTime throws if a process
 * has exited.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Welvibex
{
   // Orders processes newest first.
   class ProcessComparer : IComparer<Process>
   {
      public int Compare(Process x, Process y)
      {
         return y.StartTime.CompareTo(x.StartTime);
      }
   }
}
