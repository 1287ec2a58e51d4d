using System;
using System.Reflection;

namespace Nortaza.Blena
{
    /// <summary>
    /// Holds the handler's target only through a weak reference, so subscribing does not keep that
    /// target alive.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    public sealed class WeakEventHandler<TEventArgs> where TEventArgs : EventArgs
    {
        readonly WeakReference _targetReference;
        readonly MethodInfo _method;

        public WeakEventHandler(
          EventHandler<TEventArgs> callback)
        {
            this._method = callback.Method;
            // Tracking resurrection keeps the target reachable through finalization until it is
            // actually collected.
            this._targetReference = new WeakReference(callback.Target, true);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void Handler(object sender, TEventArgs e)
        {
            // Get the target of the WeakReference.
            object target = this._targetReference.Target;

            // Once the target has been collected, events are ignored. A static handler has no
            // target and is always called.
            if (target != null || _method.IsStatic)
            {
                // Execute the callback. 
                var callback =
                    (Action<object, TEventArgs>)Delegate.CreateDelegate(
                    typeof(Action<object, TEventArgs>),
                    target,
                    _method,
                    false);

                // The delegate is rebuilt for every event; with throwOnBindFailure false a
                // signature mismatch yields null and nothing is called.
                callback?.Invoke(sender, e);
            }
        }
    }
}
