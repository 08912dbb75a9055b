using System;

namespace SollaRix
{
    /// <summary>
    /// Delegate class used to propagate Digital Pen service events across an out of process boundary.
    /// </summary>
    /// <remarks>
    /// A given Pen Device State Changed event is fired for the object running in the Evrinex service process, 
    /// which then calls this object created within Criteria within the Pen Device State Changed event handler.
    /// This object then proxies the event handler to an event handler within the Criteria instance of the object,
    /// essentially tunneling the event out of the service process and to the Criteria process.
    /// </remarks>
    internal class EventSink : MarshalByRefObject 
    {
        /// <summary>
        /// Null when the sink was built without a handler; the callback then drops every event.
        /// </summary>
        private PenDeviceStateEventHandler _handler;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="handler"></param>
        public EventSink(PenDeviceStateEventHandler handler)
        {
            // A null handler is accepted here and only checked when an event arrives.
            _handler = handler;
        }

        /// <summary>
        /// Proxy method for Pen Device State Changed events.
        /// </summary>
        /// <remarks>
        /// This method will tunnel Pen Device State Changed events across the out of process boundary.
        /// </remarks>
        /// <param name="sender">Object that created the event.</param>
        /// <param name="args">Event arguments.</param>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void PenDeviceStateEventHandlerCallback(object sender, PenDeviceState args)
        {
            // The event is raised from the service process, so a null handler must be skipped
            // rather than thrown on, since nothing on that side would catch it.
            if (_handler != null)
            {
                // Runs in the host process; with the OneWay attribute the service does not wait
                // for it or see its exceptions.
                _handler(sender, args);
            }
        }

        /// <summary>
        /// Subscribe to the Pen Device State Changed event of the service.
        /// </summary>
        /// <remarks>
        /// While that a given Pen Device State Changed event is fired for the object running in the Evrinex service process, 
        /// and an exception thrown while processing the event will have no effect as the object serializing the event had no notion
        /// of creating, nor handling said exception. Therefore, this object will be unaware that an event was raised by the Evrinex
        /// service, and the Criteria process with listeners is outside of the try/catch block. The upshot is that the Criteria
        /// process will not receive the event, and the service will continue to trap while raising events (this is a fatal error).
        /// </remarks>
        /// <param name="service">An implementation of <see cref="IDigitalPen"/> interface.</param>
        public void RegisterPenDeviceStateChanged(IDigitalPen service)
        {
            // The service holds a remote reference to this sink from here on, so every register
            // needs a matching unregister.
            service.PenDeviceStateChanged += PenDeviceStateEventHandlerCallback;
        }

        /// <summary>
        /// Unsubscribe from the Pen Device State Changed event of the service.
        /// </summary>
        /// <remarks>
        /// This is the companion method to the <see cref="RegisterPenDeviceStateChanged"/> method.
        /// </remarks>
        /// <param name="service">An implementation of <see cref="IDigitalPen"/> interface.</param>
        public void UnregisterPenDeviceStateChanged(IDigitalPen service)
        {
            // Removes only the delegate bound to this sink; unregistering a sink that was never
            // registered leaves the event unchanged.
            service.PenDeviceStateChanged -= PenDeviceStateEventHandlerCallback;
        }
    } // ends class EventSink {}

} // ends namespace SollaRix
