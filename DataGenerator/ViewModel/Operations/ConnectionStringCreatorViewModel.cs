/*
 * Builds a connection string from bindable settings and publishes it again whenever any input
 * changes. Each input setter stores its value, rebuilds the string through ReloadConnectionString
 * and then raises its own change notification. The rebuilt text goes to ConnectionString, which
 * raises a notification of its own. The constructor turns on localhost and Windows authentication,
 * so the first string uses "localhost" and integrated security.
 */
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.StartUp;
using System.Text;

namespace DataGenerator.ViewModel.Operations
{
	public class ConnectionStringCreatorViewModel : BaseViewModel
	{
		#region Binding properties
		private string _ConnectionString;
		public string ConnectionString
		{
			get { return _ConnectionString; }
			set { _ConnectionString = value; OnPropertyChanged(); }
		}

		private bool _UseLocalhost;
		public bool UseLocalhost
		{
			get { return _UseLocalhost; }
			// The rebuild runs before this property's notification, so listeners on
			// ConnectionString see the new text before they see the change to UseLocalhost.
			set { _UseLocalhost = value; ReloadConnectionString(); OnPropertyChanged(); }
		}

		private bool _UseWindowsAuthentication;
		public bool UseWindowsAuthentication
		{
			get { return _UseWindowsAuthentication; }
			set { _UseWindowsAuthentication = value; ReloadConnectionString(); OnPropertyChanged(); }
		}

		private string _UserName;
		public string UserName
		{
			get { return _UserName; }
			set { _UserName = value; ReloadConnectionString(); OnPropertyChanged(); }
		}

		private string _Password;
		public string Password
		{
			get { return _Password; }
			set { _Password = value; ReloadConnectionString(); OnPropertyChanged(); }
		}

		private string _DatabaseName;
		public string DatabaseName
		{
			get { return _DatabaseName; }
			set { _DatabaseName = value; ReloadConnectionString(); OnPropertyChanged(); }
		}

		private string _DataSource;
		public string DataSource
		{
			get { return _DataSource; }
			set { _DataSource = value; ReloadConnectionString(); OnPropertyChanged(); }
		}

		#endregion

		public ConnectionStringCreatorViewModel()
		{
			// Each of these setters already triggers a rebuild while DatabaseName is still null.
			// Appending a null string adds nothing, so the early result contains "Initial
			// catalog=;".
			UseLocalhost = true;
			UseWindowsAuthentication = true;
			ReloadConnectionString();
		}

		#region Overrides
		protected override void InitializeModalWindow()
		{
			base.InitializeModalWindow();
			ModalTitle = Languages.titleConnectionStringCreator;
			ModalWidth = 400;
			ModalHeigth = 400;
		}
		#endregion Overrides

		/// <summary>
		/// Example: with localhost, DatabaseName "Sales" and Windows authentication, the result is
		/// "Data source=localhost;Initial catalog=Sales;Integrated security=True;". With both flags
		/// off it is "Data source=&lt;DataSource&gt;;Initial catalog=Sales;User
		/// Id=&lt;UserName&gt;;Password=&lt;Password&gt;;". DataSource, UserName and Password are
		/// kept while a flag hides them, so clearing the flag brings them back into the string.
		/// </summary>
		private void ReloadConnectionString()
		{
			var connectionString = new StringBuilder();

			// Server
			connectionString.Append("Data source=");
			if (UseLocalhost)
			{
				connectionString.Append("localhost");
			}
			else
			{
				connectionString.Append(DataSource);
			}

			connectionString.Append(";Initial catalog=");
			connectionString.Append(DatabaseName);
			connectionString.Append(";");

			// AUthentication
			if (UseWindowsAuthentication)
			{
				connectionString.Append("Integrated security=True");
			}
			else
			{
				connectionString.Append("User Id=");
				connectionString.Append(UserName);
				connectionString.Append(";Password=");
				connectionString.Append(Password);
			}
			connectionString.Append(";");
			ConnectionString = connectionString.ToString();
		}
	}
}
