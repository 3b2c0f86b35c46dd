using System;
namespace JalmeVex
{

/************************************************************************************************
 *   
 *   Class ProgressEventArgs: event args for progress changes
 * 
 *************************************************************************************************/

public class ProgressEventArgs
   {
      // Exposed
      public double progress;       // progress on scale of 0.0-1.0
      public int goal;              // total units indicating 100% completion
      public int units;             // current units achieved

      /// <summary>
      /// The constructor should ever only be used by the Progress object
      /// </summary>
      public ProgressEventArgs()
      {
      }

      public ProgressEventArgs (double progress)
      {
       this.progress = progress;
       goal = 100;
       // Assumes a goal of 100, so 0.256 becomes 26 units.
       units = Convert.ToInt32( progress * 100);
      }

      public ProgressEventArgs(int units, int goal)
      {
         this.units = units;
         this.goal = goal;
         // A goal of zero or less is reported as complete rather than dividing by zero.
         if (this.goal > 0)
            this.progress = 1.0 * units / goal;
         else
            progress = 1.0;
      }
  }
}
