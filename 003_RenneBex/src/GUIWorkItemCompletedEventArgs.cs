namespace RenneBex
{
    using System;

    /// <summary>
    /// Carries the work item's result to Completed handlers on the thread that created the item.
    /// </summary>
    public class GUIWorkItemCompletedEventArgs : EventArgs
    {
        public object Result
        {
            get
            {
                return this.result.Value;
            }
            set { this.result.Value = value; }
        }
        
        /// <summary>
        /// The state the work item was created with (its result once the work is done).
        /// </summary>
        public object State
        {
            get { return Result; }
        }

        /// <summary>
        /// Initialised before the constructor body so that assigning Result never hits a null
        /// holder.
        /// </summary>
        private WorkItemResult result = new WorkItemResult();

        internal GUIWorkItemCompletedEventArgs(object a)
        {
            Result = a;
        }

        internal sealed class ItemIdListHolder
        {
            internal ItemIdList IdList;
        }

        internal sealed class InterpolationModeHolder
        {
            internal System.Drawing.Drawing2D.InterpolationMode Mode;
        }
    }
}
