using System;
using System.Collections.Generic;
using System.Threading;
using System.Security.Policy;

using HybridStore.Server;

namespace HybridStoreSv
{
	/// <summary>
	/// inPoint HybridStore Service Host Instance.
	/// </summary>
	internal class ServiceHostInstance
	{
		/// <summary>
		/// Create an inPoint HybridStore service instance.
		/// </summary>
		/// <param name="maxCallsPending">Max number of pending calls per service instace.</param>
		public void CreateInstance (int maxCallsPending)
		{
			maxPendingCalls = maxCallsPending;

			// A limit of zero or less runs the store in this domain with no timer, so it is never
			// restarted.
			if (maxPendingCalls > 0)
			{
				//
				// Create a new AppDomain.
				//
				var domainName = $"HybridStoreService_{Guid.NewGuid ()}";
				Evidence domainEvidence = null;
				// Reusing the current setup information lets the new domain resolve the same
				// assemblies and configuration.
				var domain = AppDomain.CreateDomain (domainName, domainEvidence, AppDomain.CurrentDomain.SetupInformation);

				//
				// Create the hybrid store service.
				//
				var type = typeof (ServiceHostRef);
				// ServiceHostRef derives from MarshalByRefObject, so this is a proxy and every
				// call crosses into the new domain.
				var hsHost = (ServiceHostRef)domain.CreateInstanceAndUnwrap (type.Assembly.FullName, type.FullName);
				var period = TimeSpan.FromSeconds (60);

				appDomain        = domain;
				serviceHostRef   = hsHost;
				// The first check runs 60 seconds after creation and then every 60 seconds.
				timer            = new Timer (TimerCheckCall, null, period, period);
			}
			else
			{
				//
				// Run the service in the current AppDomain.
				//
				serviceHostRef   = new ServiceHostRef ();
				appDomain        = null;
				timer            = null;
			}
		}

		/// <summary>
		/// Timer to check the state of the service.
		/// </summary>
		/// <param name="state">Not used.</param>
		private void TimerCheckCall (object state)
		{
			try
			{
				// Only the tick that raises the counter to 1 does the check, so overlapping ticks
				// are skipped. The finally block undoes every increment, including the skipped
				// ones.
				if (Interlocked.Increment (ref timerCall) == 1)
				{
					if (serviceHostRef != null && 
					    CheckOutStandingCalls (maxPendingCalls) == false)
					{
						// The old domain is unloaded before the new one is created. The restart
						// reuses the extension saved by the last Start.
						Shutdown ();

						CreateInstance (maxPendingCalls);
						Start (svcNameExtension);
					}
				}
			}
			catch (Exception ex)
			{
				HybridStoreManager.LogMessage (HybridStoreManager.LogLevel.Error, "Failed to check the state of HybridStore!\r\n{0}", ex);
			}
			finally
			{
				Interlocked.Decrement (ref timerCall);
			}
		}

		/// <summary>
		/// Shutdown the host instance.
		/// </summary>
		public void Shutdown ()
		{
			try
			{
				// Each step is caught separately so a failure in one still lets the domain unload.
				serviceHostRef.AbortConnections ();
			}
			catch (Exception)
			{
			}

			try
			{
				serviceHostRef.Close ();
			}
			catch (Exception)
			{
			}

			if (appDomain != null)
			{
				try
				{
					AppDomain.Unload (appDomain);
				}
				catch (Exception)
				{
				}
			}

			timer?.Dispose ();
			serviceHostRef = null;
			appDomain      = null;
			timer          = null;
		}

		/// <summary>
		/// Abort all current established connections.
		/// </summary>
		public void AbortConnections ()
		{
			serviceHostRef.AbortConnections ();
		}

		/// <summary>
		/// Check if the number of outstanding calls has been reached.
		/// </summary>
		/// <param name="maxCalls">Number of outstanding calls.</param>
		/// <returns>True if the service doesn't have any outstanding calls or if communication issue, otherwise flase.</returns>
		public bool CheckOutStandingCalls (int maxCalls)
		{
			try
			{
				HybridStoreManager.LogMessage (HybridStoreManager.LogLevel.Debug, "Check the pending calls of HybridStore (limit: {0})", maxCalls);
				// False means the limit was exceeded, which makes the timer restart the store.
				return serviceHostRef.CheckOutStandingCalls (maxCalls);
			}
			catch (Exception ex)
			{
				HybridStoreManager.LogMessage (HybridStoreManager.LogLevel.Error, "Failed to check the pending calls of HybridStore!\r\n{0}", ex);
				// A failed check returns false, so a communication error also triggers a restart.
				return false;
			}
		}

		/// <summary>
		/// Start the service instance.
		/// </summary>
		/// <param name="serviceNameExtension">The service name extenstion.</param>
		/// <returns>The list of service base addresses.</returns>
		public List <Uri> Start (string serviceNameExtension)
		{
			// Saved so a timer-driven restart can start the new instance with the same extension.
			svcNameExtension = serviceNameExtension;
			return serviceHostRef.Start (serviceNameExtension);
		}

		/// <summary>
		/// Close the service instance.
		/// </summary>
		public void Close ()
		{
			serviceHostRef.Close ();
		}

		//
		// Members.
		//
		private ServiceHostRef  serviceHostRef;
		private AppDomain       appDomain;
		private System.Threading.Timer timer;

		//
		// Number of running timer checks.
		//
		private int timerCall;

		//
		// Restart after max pending calls.
		//
		private int maxPendingCalls;
		//
		// Service name extension.
		// 
		private string svcNameExtension;
	}
}
