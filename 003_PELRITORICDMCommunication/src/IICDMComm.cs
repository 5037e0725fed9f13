/*
 * Contract for raising incoming JSON message events and sending OutgoingMessage replies, with
 * disposal.
 */
using System;
using CALSAVO.RemoteAgent.Common.InternalCommunication;

namespace PELRITOR.ICDM.Communication
{
    public interface IICDMComm : IDisposable
	{
		event EventHandler<JsonMessageReceivedEventArgs> OnJsonMessageArrived;

		void SendMessage(OutgoingMessage msg);
	}
}
