#pragma warning disable CS1591

namespace TORTATOR.NET.RTP
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Collections;

    internal sealed partial class _IRTPClientEvents_EventProvider : _IRTPClientEvents_Event, System.IDisposable
    {
        // ConnectionPoint member variables.
        private IConnectionPointContainer m_ConnectionPointContainer;
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;
          
        // This method only gets called in the methods that add a delegate to the list
        // of delegates to be fired. It doesn't need to be called in the Revoke methods.
        private void Init()
        {
            IConnectionPoint tmpConnectionPoint = null;
            // This is the interface ID of the event interface that the sinks implement.
            // FindConnectionPoint must be given this exact value to find the connection point for
            // these events.
            Guid IID__IRTPClientEvents = new Guid(new byte[]{(byte)0x21, (byte)0x6a, (byte)0x99, (byte)0x05, (byte)0x9c, (byte)0x98, (byte)0x83, (byte)0x4b, (byte)0x9b, (byte)0x85, (byte)0xa3, (byte)0xdc, (byte)0x42, (byte)0x81, (byte)0x6f, (byte)0xda});
    
            // Find the connection point.
            m_ConnectionPointContainer.FindConnectionPoint(ref IID__IRTPClientEvents, out tmpConnectionPoint);
            // Init sets the connection point and creates a fresh list together. Remove clears them
            // together too, so a null list always goes with a null connection point. Init is only
            // called when the connection point is null, so it never throws away a list that still
            // holds sinks.
            m_ConnectionPoint = (IConnectionPoint)tmpConnectionPoint;
    
            // Create the list that will hold the event sink helpers.
            m_aEventSinkHelpers = new ArrayList();    
        }
    
        // Delegate add and remove methods for event SoundFinishedPlaying.
        public void add_SoundFinishedPlaying(_IRTPClientEvents_SoundFinishedPlayingEventHandler param0)
        {
            // All adds and removes take the same lock on this instance. This keeps the lazy Init,
            // the Advise call and the list update as one step, so two threads subscribing at once
            // cannot both create a connection point or corrupt the list.
            lock(this)
            {
                // If the connection point hasn't been intialized yet then do so now.
                if (m_ConnectionPoint == null)
                    Init();
    
                // Create a new event sink helper and advise it on the connection point.
                int dwCookie = 0;
                // Every add makes its own sink and its own Advise call, even for the same event or
                // the same delegate. So the native side holds one registration per subscription.
                // Each registration must be undone separately by a matching remove.
                _IRTPClientEvents_SinkHelper EventSinkHelper = new _IRTPClientEvents_SinkHelper();
                m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                // The cookie is stored before the sink goes into the list, so every sink in the
                // list can be unadvised later. Unadvise needs the exact cookie that Advise
                // returned.
                EventSinkHelper.m_dwCookie = dwCookie;
            
                // Store the event sink helper and cookie so it can be unadvised later.
                EventSinkHelper.m_SoundFinishedPlayingDelegate = param0;
                // The list keeps the sink reachable from managed code for as long as the
                // subscription lasts. It is also the only record of which cookie belongs to which
                // delegate.
                m_aEventSinkHelpers.Add(EventSinkHelper);
            }
        }
        public void remove_SoundFinishedPlaying(_IRTPClientEvents_SoundFinishedPlayingEventHandler param0)
        {
            // This takes the same lock as the add methods. A remove therefore cannot run while an
            // add is halfway through its Init or Advise steps.
            lock(this)
            {
                // Search for a cookie corresponding to the specified delegate.
                if (m_aEventSinkHelpers != null)
                {
                    // If the list is null, no handler is currently attached, and removing one is
                    // silently ignored.
                    int Count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < Count; i++)
                    {
                        _IRTPClientEvents_SinkHelper EventSinkHelper = (_IRTPClientEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Delegate equality compares the target object and the method. A handler
                        // built again from the same method on the same instance still matches, and
                        // the first matching sink in the list is removed. The null check skips
                        // sinks that were registered for one of the other six events, because each
                        // sink carries only one delegate.
                        if ((EventSinkHelper.m_SoundFinishedPlayingDelegate != null) && (EventSinkHelper.m_SoundFinishedPlayingDelegate.Equals(param0) == true))
                        {
                            // Found the helper corresponding to the specified event's delegate so
                            // remove it from the list.
                            m_aEventSinkHelpers.RemoveAt(i);
                        
                            // And then unadvise away.
                            m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                            // Count was read before RemoveAt, so a value of 1 here means the list
                            // is now empty. Only then is the connection point released and both
                            // fields cleared. The next add sees a null connection point and calls
                            // Init again.
                            if (Count == 1)
                            {
                                // No more sink helpers, so release the connection point.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                            
                                // Clear the fields since there are no delegates to be fired.
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            // The break is needed, not just an early exit. RemoveAt has shrunk the
                            // list, but the loop bound is still the old Count, so going on could
                            // index past the end. It also means a delegate added twice loses only
                            // one subscription per remove call.
                            break;
                        }
                    }
                }
            }
        }
    
        // Delegate add and remove methods for event SpeechFinished.
        public void add_SpeechFinished(_IRTPClientEvents_SpeechFinishedEventHandler param0)
        {
            // This follows the same pattern as the other add methods: lazy Init, then one sink and
            // one cookie per call.
            lock(this)
            {
                // If the connection point hasn't been intialized yet then do so now.
                if (m_ConnectionPoint == null)
                    Init();
    
                // Create a new event sink helper and advise it on the connection point.
                int dwCookie = 0;
                _IRTPClientEvents_SinkHelper EventSinkHelper = new _IRTPClientEvents_SinkHelper();
                m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                EventSinkHelper.m_dwCookie = dwCookie;
            
                // Store the event sink helper and cookie so it can be unadvised later.
                EventSinkHelper.m_SpeechFinishedDelegate = param0;
                m_aEventSinkHelpers.Add(EventSinkHelper);
            }
        }
        public void remove_SpeechFinished(_IRTPClientEvents_SpeechFinishedEventHandler param0)
        {
            lock(this)
            {
                // Search for a cookie corresponding to the specified delegate.
                if (m_aEventSinkHelpers != null)
                {
                    int Count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < Count; i++)
                    {
                        _IRTPClientEvents_SinkHelper EventSinkHelper = (_IRTPClientEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Only sinks that hold a SpeechFinished delegate can match here. The first
                        // equal one is removed.
                        if ((EventSinkHelper.m_SpeechFinishedDelegate != null) && (EventSinkHelper.m_SpeechFinishedDelegate.Equals(param0) == true))
                        {
                            // Found the helper corresponding to the specified event's delegate so
                            // remove it from the list.
                            m_aEventSinkHelpers.RemoveAt(i);
                        
                            // And then unadvise away.
                            m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                            // The Count captured before RemoveAt tells whether this was the last
                            // sink of any event type.
                            if (Count == 1)
                            {
                                // No more sink helpers, so release the connection point.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                            
                                // Clear the fields since there are no delegates to be fired.
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
    
        // Delegate add and remove methods for event DTMFToneRecognized.
        public void add_DTMFToneRecognized(_IRTPClientEvents_DTMFToneRecognizedEventHandler param0)
        {
            // This follows the same pattern as the other add methods: lazy Init, then one sink and
            // one cookie per call.
            lock(this)
            {
                // If the connection point hasn't been intialized yet then do so now.
                if (m_ConnectionPoint == null)
                    Init();
    
                // Create a new event sink helper and advise it on the connection point.
                int dwCookie = 0;
                _IRTPClientEvents_SinkHelper EventSinkHelper = new _IRTPClientEvents_SinkHelper();
                m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                EventSinkHelper.m_dwCookie = dwCookie;
            
                // Store the event sink helper and cookie so it can be unadvised later.
                EventSinkHelper.m_DTMFToneRecognizedDelegate = param0;
                m_aEventSinkHelpers.Add(EventSinkHelper);
            }
        }
        public void remove_DTMFToneRecognized(_IRTPClientEvents_DTMFToneRecognizedEventHandler param0)
        {
            lock(this)
            {
                // Search for a cookie corresponding to the specified delegate.
                if (m_aEventSinkHelpers != null)
                {
                    int Count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < Count; i++)
                    {
                        _IRTPClientEvents_SinkHelper EventSinkHelper = (_IRTPClientEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if ((EventSinkHelper.m_DTMFToneRecognizedDelegate != null) && (EventSinkHelper.m_DTMFToneRecognizedDelegate.Equals(param0) == true))
                        {
                            // Found the helper corresponding to the specified event's delegate so
                            // remove it from the list.
                            m_aEventSinkHelpers.RemoveAt(i);
                        
                            // And then unadvise away.
                            m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                            // The connection point is released only when no sink is left for any
                            // of the events, not just for this one.
                            if (Count == 1)
                            {
                                // No more sink helpers, so release the connection point.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                            
                                // Clear the fields since there are no delegates to be fired.
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
    
        // Delegate add and remove methods for event SpeechRecognized.
        public void add_SpeechRecognized(_IRTPClientEvents_SpeechRecognizedEventHandler param0)
        {
            // This follows the same pattern as the other add methods: lazy Init, then one sink and
            // one cookie per call.
            lock(this)
            {
                // If the connection point hasn't been intialized yet then do so now.
                if (m_ConnectionPoint == null)
                    Init();
    
                // Create a new event sink helper and advise it on the connection point.
                int dwCookie = 0;
                _IRTPClientEvents_SinkHelper EventSinkHelper = new _IRTPClientEvents_SinkHelper();
                m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                EventSinkHelper.m_dwCookie = dwCookie;
            
                // Store the event sink helper and cookie so it can be unadvised later.
                EventSinkHelper.m_SpeechRecognizedDelegate = param0;
                m_aEventSinkHelpers.Add(EventSinkHelper);
            }
        }
        public void remove_SpeechRecognized(_IRTPClientEvents_SpeechRecognizedEventHandler param0)
        {
            lock(this)
            {
                // Search for a cookie corresponding to the specified delegate.
                if (m_aEventSinkHelpers != null)
                {
                    int Count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < Count; i++)
                    {
                        _IRTPClientEvents_SinkHelper EventSinkHelper = (_IRTPClientEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if ((EventSinkHelper.m_SpeechRecognizedDelegate != null) && (EventSinkHelper.m_SpeechRecognizedDelegate.Equals(param0) == true))
                        {
                            // Found the helper corresponding to the specified event's delegate so
                            // remove it from the list.
                            m_aEventSinkHelpers.RemoveAt(i);
                        
                            // And then unadvise away.
                            m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                            // The connection point is released only when no sink is left for any
                            // of the events, not just for this one.
                            if (Count == 1)
                            {
                                // No more sink helpers, so release the connection point.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                            
                                // Clear the fields since there are no delegates to be fired.
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
    
        // Delegate add and remove methods for event VADBegin.
        public void add_VADBegin(_IRTPClientEvents_VADBeginEventHandler param0)
        {
            // This follows the same pattern as the other add methods: lazy Init, then one sink and
            // one cookie per call.
            lock(this)
            {
                // If the connection point hasn't been intialized yet then do so now.
                if (m_ConnectionPoint == null)
                    Init();
    
                // Create a new event sink helper and advise it on the connection point.
                int dwCookie = 0;
                _IRTPClientEvents_SinkHelper EventSinkHelper = new _IRTPClientEvents_SinkHelper();
                m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                EventSinkHelper.m_dwCookie = dwCookie;
            
                // Store the event sink helper and cookie so it can be unadvised later.
                EventSinkHelper.m_VADBeginDelegate = param0;
                m_aEventSinkHelpers.Add(EventSinkHelper);
            }
        }
        public void remove_VADBegin(_IRTPClientEvents_VADBeginEventHandler param0)
        {
            lock(this)
            {
                // Search for a cookie corresponding to the specified delegate.
                if (m_aEventSinkHelpers != null)
                {
                    int Count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < Count; i++)
                    {
                        _IRTPClientEvents_SinkHelper EventSinkHelper = (_IRTPClientEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if ((EventSinkHelper.m_VADBeginDelegate != null) && (EventSinkHelper.m_VADBeginDelegate.Equals(param0) == true))
                        {
                            // Found the helper corresponding to the specified event's delegate so
                            // remove it from the list.
                            m_aEventSinkHelpers.RemoveAt(i);
                        
                            // And then unadvise away.
                            m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                            // The connection point is released only when no sink is left for any
                            // of the events, not just for this one.
                            if (Count == 1)
                            {
                                // No more sink helpers, so release the connection point.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                            
                                // Clear the fields since there are no delegates to be fired.
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
    
        // Delegate add and remove methods for event VADEnd.
        public void add_VADEnd(_IRTPClientEvents_VADEndEventHandler param0)
        {
            // This follows the same pattern as the other add methods: lazy Init, then one sink and
            // one cookie per call.
            lock(this)
            {
                // If the connection point hasn't been intialized yet then do so now.
                if (m_ConnectionPoint == null)
                    Init();
    
                // Create a new event sink helper and advise it on the connection point.
                int dwCookie = 0;
                _IRTPClientEvents_SinkHelper EventSinkHelper = new _IRTPClientEvents_SinkHelper();
                m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                EventSinkHelper.m_dwCookie = dwCookie;
            
                // Store the event sink helper and cookie so it can be unadvised later.
                EventSinkHelper.m_VADEndDelegate = param0;
                m_aEventSinkHelpers.Add(EventSinkHelper);
            }
        }
        public void remove_VADEnd(_IRTPClientEvents_VADEndEventHandler param0)
        {
            lock(this)
            {
                // Search for a cookie corresponding to the specified delegate.
                if (m_aEventSinkHelpers != null)
                {
                    int Count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < Count; i++)
                    {
                        _IRTPClientEvents_SinkHelper EventSinkHelper = (_IRTPClientEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if ((EventSinkHelper.m_VADEndDelegate != null) && (EventSinkHelper.m_VADEndDelegate.Equals(param0) == true))
                        {
                            // Found the helper corresponding to the specified event's delegate so
                            // remove it from the list.
                            m_aEventSinkHelpers.RemoveAt(i);
                        
                            // And then unadvise away.
                            m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                            // The connection point is released only when no sink is left for any
                            // of the events, not just for this one.
                            if (Count == 1)
                            {
                                // No more sink helpers, so release the connection point.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                            
                                // Clear the fields since there are no delegates to be fired.
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
    
        // Delegate add and remove methods for event UnknownRTPPacketReceived.
        public void add_UnknownRTPPacketReceived(_IRTPClientEvents_UnknownRTPPacketReceivedEventHandler param0)
        {
            // This follows the same pattern as the other add methods: lazy Init, then one sink and
            // one cookie per call.
            lock(this)
            {
                // If the connection point hasn't been intialized yet then do so now.
                if (m_ConnectionPoint == null)
                    Init();
    
                // Create a new event sink helper and advise it on the connection point.
                int dwCookie = 0;
                _IRTPClientEvents_SinkHelper EventSinkHelper = new _IRTPClientEvents_SinkHelper();
                m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                EventSinkHelper.m_dwCookie = dwCookie;
            
                // Store the event sink helper and cookie so it can be unadvised later.
                EventSinkHelper.m_UnknownRTPPacketReceivedDelegate = param0;
                m_aEventSinkHelpers.Add(EventSinkHelper);
            }
        }
        public void remove_UnknownRTPPacketReceived(_IRTPClientEvents_UnknownRTPPacketReceivedEventHandler param0)
        {
            lock(this)
            {
                // Search for a cookie corresponding to the specified delegate.
                if (m_aEventSinkHelpers != null)
                {
                    int Count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < Count; i++)
                    {
                        _IRTPClientEvents_SinkHelper EventSinkHelper = (_IRTPClientEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if ((EventSinkHelper.m_UnknownRTPPacketReceivedDelegate != null) && (EventSinkHelper.m_UnknownRTPPacketReceivedDelegate.Equals(param0) == true))
                        {
                            // Found the helper corresponding to the specified event's delegate so
                            // remove it from the list.
                            m_aEventSinkHelpers.RemoveAt(i);
                        
                            // And then unadvise away.
                            m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                            // The connection point is released only when no sink is left for any
                            // of the events, not just for this one.
                            if (Count == 1)
                            {
                                // No more sink helpers, so release the connection point.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                            
                                // Clear the fields since there are no delegates to be fired.
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// The constructor only keeps the container. No connection point is looked up until the
        /// first handler is added, so creating the provider costs nothing if nobody subscribes. The
        /// cast throws InvalidCastException if the object does not implement
        /// IConnectionPointContainer.
        /// </summary>
        public _IRTPClientEvents_EventProvider (object param0)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer)param0;
        }
        
            /// <summary>
            /// Dispose releases the sinks and then calls SuppressFinalize. This stops the
            /// runtime from running the finalizer a second time when the object is collected.
            /// </summary>
            public void Dispose()
        {
            this.ReleaseSinks();
            GC.SuppressFinalize(this);
        }

        ~_IRTPClientEvents_EventProvider()
        {
            this.ReleaseSinks();
        }

        // Unadvises every sink that is still attached and releases the connection point.
        private void ReleaseSinks()
        {
            lock(this)
            {
                if (m_ConnectionPoint != null)
                {
                    foreach (_IRTPClientEvents_SinkHelper EventSinkHelper in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
        }
        
    }
}
