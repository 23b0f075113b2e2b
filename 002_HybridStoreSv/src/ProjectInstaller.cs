using System.Collections;
using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;

namespace HybridStoreSv
{
	/// <summary>
	/// Designer generated class for the HybridStore service installer.
	/// </summary>
	[RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public ProjectInstaller()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Installer on before install handler.
		/// </summary>
		protected override void OnBeforeInstall(IDictionary savedState)
		{
			//
			// Check the installation parameters 
			//
			var installContext = Context;
			// Parameters come from the installer context, so a missing one yields null here rather
			// than an exception. Leading and trailing spaces are removed from both values,
			// including the password.
			var username = installContext.Parameters["username"]?.Trim();
			var password = installContext.Parameters["password"]?.Trim();

			// Both values are required: a blank or missing username or password falls back to
			// LocalSystem and ignores the other value.
			if (string.IsNullOrEmpty (username) ||
			    string.IsNullOrEmpty (password))
				serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
			else
			{
				serviceProcessInstaller1.Password = password;
				serviceProcessInstaller1.Username = username;
				serviceProcessInstaller1.Account  = ServiceAccount.User;
			}

			// The account is set before the base call so the child installers see it when they
			// run.
			base.OnBeforeInstall (savedState);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">
		/// true			if managed resources should be disposed; otherwise, false.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Set the ProjectInstaller properties.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// serviceProcessInstaller1
			// 
			serviceProcessInstaller1 = new ServiceProcessInstaller();
			serviceProcessInstaller1.Account  = ServiceAccount.LocalSystem;
			serviceProcessInstaller1.Password = null;
			serviceProcessInstaller1.Username = null;

			//
			// inPoint.HybridStore Service Installer 
			//
			serviceInstaller1 = new HsServiceInstaller();
			serviceInstaller1.DelayedAutoStart = true;
			serviceInstaller1.Description      = "inPoint Hybrid Store Service";
			serviceInstaller1.DisplayName      = "inPoint.HybridStore";
			serviceInstaller1.ServiceName      = "inPoint.HybridStore";
			serviceInstaller1.StartType        = ServiceStartMode.Automatic;

			//
			// Add all the Installers to this one
			//
			Installers.AddRange (new Installer[]{
				serviceProcessInstaller1
				, serviceInstaller1
			});
		}

		/// <summary>
		/// Designer generated variables.
		/// </summary>
		private System.ComponentModel.IContainer    components;
		private ServiceProcessInstaller             serviceProcessInstaller1;
		private HsServiceInstaller                  serviceInstaller1;
	}
}
