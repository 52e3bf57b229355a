using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows.Forms;

namespace TORTATOR.NET.Tracing
{
	/// <summary>
	/// Keeps the messages that every layer traces, saves them, and shows them in a window.
	/// </summary>
	internal class TraceManager
	{
		private static readonly object syncRoot = new object();
		private static readonly object windowLock = new object();
		private static readonly DataSet traceData = CreateTraceData();
		private static volatile bool enableUpdates;
		private static TraceForm traceForm;
		private static Thread uiThread;

		/// <summary>
		/// Whether traced messages are kept; false at start.
		/// </summary>
		public static bool EnableUpdates
		{
			get { return enableUpdates; }
			set { enableUpdates = value; }
		}

		/// <summary>
		/// Keeps a message while updates are enabled; safe to call from any thread.
		/// </summary>
		public static void AddTraceMessage(TraceMessageType type, string title, string description, string from, string to)
		{
			if (!enableUpdates)
			{
				return;
			}
			object[] values = new object[] { DateTime.Now, type.ToString(), title, description, from, to };
			lock (syncRoot)
			{
				traceData.Tables[0].Rows.Add(values);
				if (traceForm != null)
				{
					traceForm.Queue(values);
				}
			}
		}

		/// <summary>
		/// Writes the kept messages to the file as DataSet XML.
		/// </summary>
		public static void SaveTracefile(string filename)
		{
			DataSet copy;
			lock (syncRoot)
			{
				copy = traceData.Copy();
			}
			copy.WriteXml(filename, XmlWriteMode.WriteSchema);
		}

		/// <summary>
		/// Empties the trace and the open window.
		/// </summary>
		public static void ClearMessages()
		{
			lock (syncRoot)
			{
				traceData.Tables[0].Clear();
				if (traceForm != null)
				{
					traceForm.QueueClear();
				}
			}
		}

		/// <summary>
		/// Opens the tracing window on a UI thread of its own, or brings it to the front.
		/// </summary>
		public static void ShowTracingUI()
		{
			lock (windowLock)
			{
				TraceForm open;
				lock (syncRoot)
				{
					open = traceForm;
				}
				if (open != null)
				{
					open.Post(delegate { open.Activate(); });
					return;
				}
				Exception failure = null;
				ManualResetEvent shown = new ManualResetEvent(false);
				Thread thread = new Thread(delegate ()
				{
					TraceForm form = null;
					try
					{
						form = new TraceForm();
						IntPtr handle = form.Handle;
						lock (syncRoot)
						{
							foreach (DataRow row in traceData.Tables[0].Rows)
							{
								form.Queue(row.ItemArray);
							}
							traceForm = form;
							uiThread = Thread.CurrentThread;
						}
						form.Shown += delegate { shown.Set(); };
						Application.Run(form);
					}
					catch (Exception ex)
					{
						failure = ex;
					}
					finally
					{
						Forget(form);
						shown.Set();
					}
				});
				thread.Name = "Trace window";
				thread.IsBackground = true;
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				shown.WaitOne();
				if (failure != null)
				{
					throw new InvalidOperationException("Unable to open the tracing window.", failure);
				}
			}
		}

		/// <summary>
		/// Closes the tracing window, if it is open.
		/// </summary>
		public static void HideTracingUI()
		{
			lock (windowLock)
			{
				TraceForm form;
				Thread thread;
				lock (syncRoot)
				{
					form = traceForm;
					thread = uiThread;
				}
				if (form == null)
				{
					return;
				}
				form.Post(delegate { form.Close(); });
				if (thread != Thread.CurrentThread)
				{
					thread.Join(5000);
				}
			}
		}

		private static void Forget(TraceForm form)
		{
			lock (syncRoot)
			{
				if (traceForm == form)
				{
					traceForm = null;
					uiThread = null;
				}
			}
		}

		private static DataSet CreateTraceData()
		{
			DataSet data = new DataSet("Trace");
			DataTable table = data.Tables.Add("Message");
			table.Columns.Add("Time", typeof(DateTime));
			table.Columns.Add("Type", typeof(string));
			table.Columns.Add("Title", typeof(string));
			table.Columns.Add("Description", typeof(string));
			table.Columns.Add("From", typeof(string));
			table.Columns.Add("To", typeof(string));
			return data;
		}

		/// <summary>
		/// The tracing window: one list of the messages, filled in batches on its own thread.
		/// </summary>
		private class TraceForm : Form
		{
			public readonly ListView List = new ListView();
			// Guarded by syncRoot.
			private readonly List<object[]> pending = new List<object[]>();
			private bool clearPending;
			private bool drainPosted;

			public TraceForm()
			{
				Text = "SIP Trace";
				Width = 900;
				Height = 500;
				List.Dock = DockStyle.Fill;
				List.View = View.Details;
				List.FullRowSelect = true;
				List.Columns.Add("Time", 90);
				List.Columns.Add("Type", 115);
				List.Columns.Add("Title", 140);
				List.Columns.Add("From", 130);
				List.Columns.Add("To", 130);
				List.Columns.Add("Description", 400);
				Controls.Add(List);
			}

			/// <summary>
			/// Queues a row for the list; called under syncRoot.
			/// </summary>
			public void Queue(object[] values)
			{
				pending.Add(values);
				PostDrain();
			}

			/// <summary>
			/// Queues the emptying of the list; called under syncRoot.
			/// </summary>
			public void QueueClear()
			{
				pending.Clear();
				clearPending = true;
				PostDrain();
			}

			/// <summary>
			/// Runs the action on the window's thread; does nothing once the window is gone.
			/// </summary>
			public void Post(MethodInvoker action)
			{
				try
				{
					BeginInvoke(action);
				}
				catch (InvalidOperationException)
				{
				}
			}

			private void PostDrain()
			{
				if (!drainPosted)
				{
					drainPosted = true;
					Post(Drain);
				}
			}

			private void Drain()
			{
				object[][] rows;
				bool clear;
				lock (syncRoot)
				{
					rows = pending.ToArray();
					pending.Clear();
					clear = clearPending;
					clearPending = false;
					drainPosted = false;
				}
				List.BeginUpdate();
				if (clear)
				{
					List.Items.Clear();
				}
				List.Items.AddRange(Array.ConvertAll(rows, ToItem));
				List.EndUpdate();
			}

			private static ListViewItem ToItem(object[] values)
			{
				string description = Convert.ToString(values[3]).Replace("\r", "").Replace('\n', ' ');
				if (description.Length > 256)
				{
					description = description.Substring(0, 256);
				}
				return new ListViewItem(new string[] {
					((DateTime)values[0]).ToString("HH:mm:ss.fff"),
					(string)values[1],
					Convert.ToString(values[2]),
					Convert.ToString(values[4]),
					Convert.ToString(values[5]),
					description });
			}

			protected override void OnFormClosed(FormClosedEventArgs e)
			{
				Forget(this);
				base.OnFormClosed(e);
			}
		}
	}
}
