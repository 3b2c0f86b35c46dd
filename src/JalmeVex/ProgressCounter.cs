using System;

namespace JalmeVex
{

/**************************************************************************************************
 * 
 *   Class ProgressCounter: object to track verification progress.
 *
 *************************************************************************************************/

public class ProgressCounter
   {
      public event ProgressChangedHandler Changed;
      private int _units;            // current progress in some defined unit
      private int _goal = 100;       // number of units required to complete task
      private double _value;         // progress on scale from 0.0 - 1.0, where 1.0 == 100% complete
      private bool _finished;        // whether the task is complete or not

      /// <summary>
      /// The number of units needed for verified progress 
      /// </summary>
      public int goal
      {
       get { return _goal; }
       set { SetGoal(value); }
      }
      /// <summary>
      /// Current progress on scale from 0.0-1.0
      /// </summary>
      public double value
      {
         get { return _value; }
      }

      /// <summary>
      /// Whether the progress is complete or not
      /// </summary>
      public bool finished
      {
         get { return _finished;  }
      }

       /// <summary>
       /// Generates a new progress counter with a 100 goal
       /// </summary>
       public ProgressCounter()
       {

       }

       /// <summary>
       /// Generates a new progress counter with a defined number of units required
       /// to finish progress verification
       /// </summary>
       public ProgressCounter(int goal)
       {
          SetGoal(goal);
       }

       // SET THE PROGRESS GOAL
       public void SetGoal(int goal)
       {
         // A negative goal changes nothing but still raises Changed.
         if (goal > 0)
         {
            _goal = goal;
            _value = 1.0 * _units / _goal;
         }
         else if (goal == 0)
         {
            // A zero goal also resets the units; Set(int) afterwards keeps the value at 0.
            _goal = 0; _value = 0; _units = 0;
         }
         OnChange();
       }

       /// <summary>
       /// Sets the absolute number of units that have been achieved
       /// </summary>
       /// <param name="units">the absolute number of units achieved</param>
       public void Set(int units = 1)
       {
         _units = units;
         // Progress is not clamped: 150 units on a goal of 100 gives a value of 1.5.
         _value = _goal > 0 ? 1.0 * _units / _goal : 0;
         OnChange();
       }

       /// <summary>
       /// Sets the progress as a value of 0.0-1.0
       /// </summary>
       /// <param name="progress">The progress value achieved as 0.0 - 1.0</param>
       public void Set (double progress)
       {
           _value = progress;
           // Rounds to the nearest unit, e.g. 0.333 on a goal of 100 stores 33 units.
           _units = Convert.ToInt32(_value * _goal);
           OnChange();
       }

       /// <summary>
       /// Adds to the progress from the current as a value of 0.0 - 1.0d
       /// </summary>
       /// <param name="progress">The amount to increment by as 0.0 - 1.0</param>
       public void Add(double progress)
       {
          // Adds on the 0.0-1.0 scale, then recomputes units from it, so repeated small steps are
          // not lost to unit rounding.
          Set(_value + progress);
       }

       /// <summary>
       /// Adds to the progress from the current as a value of N units
       /// </summary>
       /// <param name="units">The absolute number of units to add</param>
       public void Add(int units = 1)
       {
       Set(_units + units);
       }

       /// <summary>
       /// Marks the progress as finished with 100% completion
       /// </summary>
       public void Finish()
       {
       // Only this method sets finished; reaching the goal through Set or Add leaves it false.
       _units = _goal;
       _value = 1.0;
       _finished = true;
       OnChange();
       }

       //--------------------------------------------------
       private void OnChange()
       {
       if (Changed != null)
       {
          var eventArgs = new ProgressEventArgs();
          eventArgs.progress = _value;
          eventArgs.units = _units;
          eventArgs.goal = _goal;
          Changed(this, eventArgs);
       }
       }
   }

}
