/*
 * Bridges a COM source interface's callbacks to .NET events. Each add on an event creates a new
 * _IAudioPlayer2Events_SinkHelper, advises it on a connection point that is looked up lazily from
 * the container given to the constructor, and stores it with its cookie in m_aEventSinkHelpers.
 * The COM object then calls the helper's methods, and the helper forwards only the callback whose
 * delegate it holds. Removing a handler unadvises and drops the matching helper. Removing the last
 * one releases the connection point, so the next add starts over through Init. All subscription
 * changes and Dispose run under a lock on the provider instance.
 */
using System;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace NCTAUDIOPLAYER2Lib
{
	////====================================================================
	//// This class will handle the incoming source interface events for 
	//// the coclass allowing the implementing code for the interface methods 
	//// to be dynamically changed at run-time.
	////====================================================================
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	sealed internal class _IAudioPlayer2Events_SinkHelper : _IAudioPlayer2Events
	{
		
		/// <summary>
		/// Each helper holds exactly one non-null delegate, the one set by the event accessor that
		/// created it; the other three stay null.
		/// </summary>
		public _IAudioPlayer2Events_EndArrayPlayEventHandler m_EndArrayPlayDelegate;
		public _IAudioPlayer2Events_TimerEventHandler m_TimerDelegate;
		public _IAudioPlayer2Events_RequestOnLoadArrayEventHandler m_RequestOnLoadArrayDelegate;
		public _IAudioPlayer2Events_EndPlayEventHandler m_EndPlayDelegate;
		/// <summary>
		/// Cookie returned by IConnectionPoint.Advise for this helper; remove and Dispose pass it
		/// to Unadvise to detach just this sink.
		/// </summary>
		public int m_dwCookie;
		/// <summary>
		/// Every helper is advised for the whole interface, so it receives all four callbacks; the
		/// null checks make it ignore the three it was not created for, so a subscriber to one
		/// event never sees another event's calls.
		/// </summary>
		public void EndArrayPlay()
		{
			if (m_EndArrayPlayDelegate != null) m_EndArrayPlayDelegate();
		}

		public void Timer(int param0, int param1, int param2)
		{
			if (m_TimerDelegate != null) m_TimerDelegate(param0, param1, param2);
		}

		public void RequestOnLoadArray()
		{
			if (m_RequestOnLoadArrayDelegate != null) m_RequestOnLoadArrayDelegate();
		}

		public void EndPlay()
		{
			if (m_EndPlayDelegate != null) m_EndPlayDelegate();
		}

		/// <summary>
		/// Starts unadvised, with cookie 0 and no delegates; the event add accessor fills in the
		/// cookie and one delegate after Advise returns.
		/// </summary>
		internal _IAudioPlayer2Events_SinkHelper ()
		{
			m_dwCookie = 0;
			m_EndArrayPlayDelegate = null;
			m_TimerDelegate = null;
			m_RequestOnLoadArrayDelegate = null;
			m_EndPlayDelegate = null;
		}

	}

	////====================================================================
	//// This class implements a standard set of multicast delegates that 
	//// are used to call all given sink helpers when a particular event is 
	//// fired.
	////====================================================================
	sealed internal class _IAudioPlayer2Events_EventProvider : _IAudioPlayer2Events_Event, IDisposable
	{
		/// <summary>
		/// Set once by the constructor and kept for the provider's lifetime, so Init can look up
		/// the connection point again after it has been released.
		/// </summary>
		private IConnectionPointContainer m_ConnectionPointContainer;
		/// <summary>
		/// Holds one sink helper per add call, in subscription order; it is null until the first
		/// add and becomes null again after the last remove or Dispose.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;
		/// <summary>
		/// Null also means "not connected": add accessors call Init when it is null, and Dispose
		/// does nothing when it is null.
		/// </summary>
		private IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Looks up the source interface's connection point by its interface ID and starts an empty
		/// helper list; callers hold the lock and call it only while m_ConnectionPoint is null.
		/// </summary>
		private void Init()
		{
			IConnectionPoint tmp;
			Guid tmp2 = new Guid(new Byte[16]{ 0xba, 0x87, 0xac, 0x46, 0xc7, 0xbe, 0x46, 0x45, 0xa2, 0x26, 0xa1, 0x1f, 0x84, 0x38, 0xfe, 0x42 });

			m_ConnectionPointContainer.FindConnectionPoint(ref tmp2, out tmp);
			m_ConnectionPoint = (IConnectionPoint) tmp;
			
			m_aEventSinkHelpers = new ArrayList();
		}

		public event _IAudioPlayer2Events_EndArrayPlayEventHandler EndArrayPlay
		{
			add
			{
				// Locks on the provider itself so concurrent adds, removes and Dispose see a
				// matching connection point and helper list.
				Monitor.Enter(this);

				try
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}

					// Setup a new sink helper
					_IAudioPlayer2Events_SinkHelper sinkHelper = new _IAudioPlayer2Events_SinkHelper();

					int cookie = 0;
					// Advise runs before the cookie, delegate and list entry are set; if it
					// throws, the finally still releases the lock and the helper is never
					// recorded.
					m_ConnectionPoint.Advise(sinkHelper, out cookie);
					sinkHelper.m_dwCookie = cookie;
					sinkHelper.m_EndArrayPlayDelegate = value;
					
					// Add the new sink helper into the collection
					m_aEventSinkHelpers.Add(sinkHelper);
				}

				finally
				{
					Monitor.Exit(this);
				}
			}
			remove
			{
				// Searches in subscription order and detaches only the first helper whose delegate
				// equals value, so a handler added twice needs two removes; removing a handler
				// that was never added does nothing.
				Monitor.Enter(this);

				try
				{
					if (m_aEventSinkHelpers != null)
					{
						int nCount = m_aEventSinkHelpers.Count;
					
						for (int i = 0; i < nCount ; i++ )
						{
							_IAudioPlayer2Events_SinkHelper sinkHelper = 
								(_IAudioPlayer2Events_SinkHelper) m_aEventSinkHelpers[i];

							if ((sinkHelper.m_EndArrayPlayDelegate != null) && 
								(sinkHelper.m_EndArrayPlayDelegate.Equals(value)))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);

								// nCount is the count taken before RemoveAt, so a value of 1 means
								// the list is now empty. The connection point is then released and
								// both fields are nulled, so a later add calls Init again; the
								// break right after keeps the stale count from being used.
								if (nCount <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;	
								}
								break;
							}
						}
					}
				}

				finally
				{
					Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// Follows the same add and remove pattern as EndArrayPlay but matches on m_TimerDelegate;
		/// helpers created here pass Timer's three int arguments through unchanged.
		/// </summary>
		public event _IAudioPlayer2Events_TimerEventHandler Timer
		{
			add
			{
				Monitor.Enter(this);

				try
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}

					// Setup a new sink helper
					_IAudioPlayer2Events_SinkHelper sinkHelper = new _IAudioPlayer2Events_SinkHelper();

					int cookie = 0;
					m_ConnectionPoint.Advise(sinkHelper, out cookie);
					sinkHelper.m_dwCookie = cookie;
					sinkHelper.m_TimerDelegate = value;
					
					// Add the new sink helper into the collection
					m_aEventSinkHelpers.Add(sinkHelper);
				}

				finally
				{
					Monitor.Exit(this);
				}
			}
			remove
			{
				Monitor.Enter(this);

				try
				{
					if (m_aEventSinkHelpers != null)
					{
						int nCount = m_aEventSinkHelpers.Count;
					
						for (int i = 0; i < nCount ; i++ )
						{
							_IAudioPlayer2Events_SinkHelper sinkHelper = 
								(_IAudioPlayer2Events_SinkHelper) m_aEventSinkHelpers[i];

							if ((sinkHelper.m_TimerDelegate != null) && 
								(sinkHelper.m_TimerDelegate.Equals(value)))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);

								if (nCount <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;	
								}
								break;
							}
						}
					}
				}

				finally
				{
					Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// Follows the same pattern, keyed on m_RequestOnLoadArrayDelegate.
		/// </summary>
		public event _IAudioPlayer2Events_RequestOnLoadArrayEventHandler RequestOnLoadArray
		{
			add
			{
				Monitor.Enter(this);

				try
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}

					// Setup a new sink helper
					_IAudioPlayer2Events_SinkHelper sinkHelper = new _IAudioPlayer2Events_SinkHelper();

					int cookie = 0;
					m_ConnectionPoint.Advise(sinkHelper, out cookie);
					sinkHelper.m_dwCookie = cookie;
					sinkHelper.m_RequestOnLoadArrayDelegate = value;
					
					// Add the new sink helper into the collection
					m_aEventSinkHelpers.Add(sinkHelper);
				}

				finally
				{
					Monitor.Exit(this);
				}
			}
			remove
			{
				Monitor.Enter(this);

				try
				{
					if (m_aEventSinkHelpers != null)
					{
						int nCount = m_aEventSinkHelpers.Count;
					
						for (int i = 0; i < nCount ; i++ )
						{
							_IAudioPlayer2Events_SinkHelper sinkHelper = 
								(_IAudioPlayer2Events_SinkHelper) m_aEventSinkHelpers[i];

							if ((sinkHelper.m_RequestOnLoadArrayDelegate != null) && 
								(sinkHelper.m_RequestOnLoadArrayDelegate.Equals(value)))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);

								if (nCount <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;	
								}
								break;
							}
						}
					}
				}

				finally
				{
					Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// Follows the same pattern, keyed on m_EndPlayDelegate.
		/// </summary>
		public event _IAudioPlayer2Events_EndPlayEventHandler EndPlay
		{
			add
			{
				Monitor.Enter(this);

				try
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}

					// Setup a new sink helper
					_IAudioPlayer2Events_SinkHelper sinkHelper = new _IAudioPlayer2Events_SinkHelper();

					int cookie = 0;
					m_ConnectionPoint.Advise(sinkHelper, out cookie);
					sinkHelper.m_dwCookie = cookie;
					sinkHelper.m_EndPlayDelegate = value;
					
					// Add the new sink helper into the collection
					m_aEventSinkHelpers.Add(sinkHelper);
				}

				finally
				{
					Monitor.Exit(this);
				}
			}
			remove
			{
				Monitor.Enter(this);

				try
				{
					if (m_aEventSinkHelpers != null)
					{
						int nCount = m_aEventSinkHelpers.Count;
					
						for (int i = 0; i < nCount ; i++ )
						{
							_IAudioPlayer2Events_SinkHelper sinkHelper = 
								(_IAudioPlayer2Events_SinkHelper) m_aEventSinkHelpers[i];

							if ((sinkHelper.m_EndPlayDelegate != null) && 
								(sinkHelper.m_EndPlayDelegate.Equals(value)))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);

								if (nCount <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;	
								}
								break;
							}
						}
					}
				}

				finally
				{
					Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// The cast throws InvalidCastException if obj does not implement
		/// IConnectionPointContainer; nothing is connected until the first event add.
		/// </summary>
		public _IAudioPlayer2Events_EventProvider (object obj)
		{
			m_ConnectionPointContainer = (IConnectionPointContainer) obj;
		}

		public void Dispose()
			{
				Dispose(true);
			}

		/// <summary>
		/// Can run more than once: after the first run m_ConnectionPoint is null and the block is
		/// skipped.
		/// </summary>
		private void Dispose(Boolean disposing)
		{
			// Sinks still attached are unadvised and the connection point is released.
			Monitor.Enter(this);

			try
			{
				if (m_ConnectionPoint != null)
				{
					// Unadvises every remaining helper before releasing the connection point, so
					// the COM object stops calling into sinks of a disposed provider.
					foreach (_IAudioPlayer2Events_SinkHelper sinkHelper in m_aEventSinkHelpers)
					{
						m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
					}
					Marshal.ReleaseComObject(m_ConnectionPoint);
					m_ConnectionPoint = null;
					m_aEventSinkHelpers = null;
				}
			}

			finally
			{
				Monitor.Exit(this);
			}

			// Only an explicit Dispose suppresses finalization; the finalizer passes false because
			// the object is already being finalized.
			if (disposing)
			{
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Runs when Dispose was never called and detaches any sinks still advised.
		/// </summary>
		~_IAudioPlayer2Events_EventProvider()
		{
			Dispose(false);
		}
	}
}
