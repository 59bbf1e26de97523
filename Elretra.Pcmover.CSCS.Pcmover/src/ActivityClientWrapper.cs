/*
 * Passes activity notifications from the client engine base class on to script functions. Each
 * override runs the interpreter function named in the matching Callbacks property and passes the
 * notification data wrapped as interpreter variables. It then calls the base implementation. A
 * null or blank name skips only the script call, and the base call still runs. The interpreter is
 * reached through the PcmoverWrapper given to the constructor, which is also handed to the base as
 * its engine.
 */
using Elretra.Pcmover.Contracts;
namespace Elretra.Pcmover.CSCS.Pcmover
{
    using ClientEngine;

    public class ActivityClientWrapper : ActivityClient
    {
        private PcmoverWrapper _wrapper;
        /// <summary>
        /// Created once per wrapper and never replaced. Its properties are read afresh on every
        /// notification, so a name set or changed later applies from the next notification on.
        /// </summary>
        public ActivityCallbacks Callbacks { get; } = new ActivityCallbacks();

        public ActivityClientWrapper(PcmoverWrapper engine)
            : base(engine)
        {
            this._wrapper = engine;
        }

        public override void OnActivityInfoChanged(ActivityInfo activityInfo)
        {
            if (!string.IsNullOrWhiteSpace(this.Callbacks.ActivityInfoChanged))
            {
                // The script function runs on whatever thread delivered the notification, and it
                // finishes before the base handler is called.
                this._wrapper.InterpreterInstance.Run(this.Callbacks.ActivityInfoChanged, new SplitAndMerge.Variable(activityInfo));
            }

            base.OnActivityInfoChanged(activityInfo);
        }

        public override void OnProgress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
            if (!string.IsNullOrWhiteSpace(this.Callbacks.Progress))
            {
                this._wrapper.InterpreterInstance.Run(this.Callbacks.Progress, new SplitAndMerge.Variable(activityInfo), new SplitAndMerge.Variable(progressInfo));
            }

            base.OnProgress(activityInfo, progressInfo);
        }

        public override void OnSucceeded(ActivityInfo info)
        {
            if (!string.IsNullOrWhiteSpace(this.Callbacks.Succeeded))
            {
                this._wrapper.InterpreterInstance.Run(this.Callbacks.Succeeded, new SplitAndMerge.Variable(info));
            }

            base.OnSucceeded(info);
        }

        public override void OnDone(ActivityInfo info)
        {
            if (!string.IsNullOrWhiteSpace(this.Callbacks.Done))
            {
                this._wrapper.InterpreterInstance.Run(this.Callbacks.Done, new SplitAndMerge.Variable(info));
            }

            base.OnDone(info);
        }

        public class ActivityCallbacks
        {
            public string ActivityInfoChanged { get; set; }
            public string Progress { get; set; }
            public string Succeeded { get; set; }
            public string Done { get; set; }
        }
    }
}
