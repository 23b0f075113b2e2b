using System;
using System.Collections.Generic;

using HybridStore.Server;

namespace HybridStoreSv
{
	/// <summary>
	/// Hybrid Store service reference.
	/// </summary>
	internal class ServiceHostRef : MarshalByRefObject
	{
		/// <summary>
		/// Abort all current established connections.
		/// </summary>
		public void AbortConnections ()
		{
			if (hsManager != null)
				hsManager.AbortConnections ();
		}

		/// <summary>
		/// Check if the number of outstanding calls has been reached.
		/// </summary>
		/// <param name="maxCalls">Number of outstanding calls.</param>
		/// <returns>True if the service doesn't have any outstanding calls or if communication issue, otherwise flase.</returns>
		public bool CheckOutStandingCalls (int maxCalls)
		{
			// Before Start or after Close this reports within limit, so the timer does not restart
			// an idle host.
			if (hsManager == null)
				return true;

			return hsManager.CheckOutStandingCalls (maxCalls);
		}

		/// <summary>
		/// Open all hybrid store services.
		/// </summary>
		/// <param name="serviceNameExtension">The service name extension.</param>
		public List <Uri> Start (string serviceNameExtension)
		{
			// Each Start creates a new manager and replaces any earlier one.
			hsManager = new HybridStoreManager (null, serviceNameExtension);
			return hsManager.Open ();
		}

		/// <summary>
		/// Close all hybrid store services.
		/// </summary>
		public void Close ()
		{
			// Requires a prior Start, since hsManager is null before it and after a previous
			// Close.
			hsManager.Close ();
			// Cleared so that later AbortConnections and CheckOutStandingCalls calls do nothing.
			hsManager = null;
		}

		/// <summary>
		/// Hybrid Store Manager reference.
		/// </summary>
		private HybridStoreManager hsManager;
	}
}
