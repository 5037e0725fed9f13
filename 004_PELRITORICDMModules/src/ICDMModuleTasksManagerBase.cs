/*
 * Serves as a base for managers that take JSON messages from an IICDMComm and pass them to a
 * subclass's HandleMessage. The constructor subscribes to the message event. Each arrival records
 * the UTC time under a lock before dispatch, so TimeSinceLastMessageReceived reports idle time.
 * Dispose runs the subclass hook, unsubscribes, disposes the comm and logs any failure instead of
 * throwing it.
 */
using System;
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.InternalCommunication;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common;
using System.Reflection;
using PELRITOR.ICDM.Communication;

namespace PELRITOR.ICDM.Modules
{
	public abstract class ICDMModuleTasksManagerBase : IDisposable
	{
		protected readonly IICDMComm m_msgMgr;

		protected static readonly ILog s_log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		protected abstract void HandleMessage(JsonMessageReceivedEventArgs data);

		public TimeSpan TimeSinceLastMessageReceived { get { lock( m_locker ) return DateTime.UtcNow - m_lastReceived; } }


		private DateTime m_lastReceived;
		/// <summary>
		/// Shared with subclasses. This class neither reads nor writes it.
		/// </summary>
		protected readonly Dictionary<string, IICDMModuleTask> m_moduleTasks = new Dictionary<string, IICDMModuleTask>();
		private object m_locker = new object();


		public ICDMModuleTasksManagerBase( IICDMComm msgMgr )
		{
			// Starts the idle clock at construction, so elapsed time counts from creation until
			// the first message.
			m_lastReceived = DateTime.UtcNow;

			m_msgMgr = msgMgr;
			m_msgMgr.OnJsonMessageArrived += OnJsonMessageArrived;
		}

		private void OnJsonMessageArrived( object sender, JsonMessageReceivedEventArgs e )
		{
			lock (m_locker) m_lastReceived = DateTime.UtcNow;

			HandleMessage( e );
		}

		protected virtual void OnDispose()
		{
		}

		public virtual void Dispose()
		{
			try
			{
				s_log.Info( "Disposing" );

				// Runs while the handler is still subscribed, so messages can still arrive during
				// subclass cleanup.
				OnDispose();

				m_msgMgr.OnJsonMessageArrived -= OnJsonMessageArrived;
				m_msgMgr.Dispose();

				s_log.Info( "Disposed" );
			}
			catch( Exception ex )
			{
				s_log.Error( ex, "Failed Dispose" );
			}
		}
	}
}
