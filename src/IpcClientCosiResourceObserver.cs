/*
 * Forwards resource update notifications to a Sender, adding the rip unit id given at
 * construction. The forwarding is queued on an active object, so the notifying call returns before
 * anything is sent.
 */
using Ixvera.IFace.Cosi;
using System.Collections.Generic;

using Ixvera.Proglibs.AO;
using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Client
{
	public class IpcClientCosiResourceObserver : IResourceNotifications
	{
		public Sender Sender { get; private set; }
		private readonly IActiveObject activeListener;
		private readonly string _mRipUnitid;

		public IpcClientCosiResourceObserver(IActiveObject activeListener, Sender sender, string ripUnitId)
		{
			Dus.Assert(sender != null, "Sender cannot be null");
			Dus.Trace2("IpcClientCosiResourceObserver: creating a new instance");

			this.activeListener = activeListener;
			Sender = sender;
			_mRipUnitid = ripUnitId;
		}

		public void NotifyResourceUpdates(List <ResourceUpdate> update)
	    {
            // The closure captures the list reference, so its contents are read when the queued
            // action runs, not when the notification arrives.
            activeListener.Schedule(() =>
            {
                Dus.Trace2(string.Format("NotifyResourceUpdates, rip unit id[{0}]", _mRipUnitid));
                Sender.NotifyResourceUpdates(_mRipUnitid, update);
            });
		}
	}
}
