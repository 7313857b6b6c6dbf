/*
 * Adds no members to ProgressEventArgs; its two constructors pass progress, max and an optional
 * progress-per-second rate straight to the base.
 */
using MineVik.Utility;

namespace MineVik.Data.Core.Ocean 
{ 
    public class OceanProgressEventArgs : ProgressEventArgs
    {
        public OceanProgressEventArgs(long progress, long max) :
            base(progress, max)
        {

        }

        public OceanProgressEventArgs(long progress, long max, double progressPerSecond) :
            base(progress, max, progressPerSecond)
        {

        }
    }
}
