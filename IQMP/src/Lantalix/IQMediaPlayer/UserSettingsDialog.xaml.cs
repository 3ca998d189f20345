/*
 * A WPF control that lets the user pick the interface language and shows the current user's name,
 * plus a multi-value converter that ANDs its bool and int inputs. The constructor checks the
 * language toggle that matches the saved setting. Initialize must then be called with a controller
 * before any language button is pressed. Pressing a button saves the language, switches the thread
 * cultures and asks the controller to refresh. The controller's LanguageChanged event re-syncs the
 * toggles, and its UserChanged event updates the name label.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Globalization;
using System.Windows.Data;
using IQMP;
using Lantalix.IQMediaPlayer.Properties;

//--------------------------------------------------------------

namespace Lantalix.IQMediaPlayer
{
	public partial class UserSettingsDialog:UserControl
	{
		/// <summary>
		/// Starts with an empty delegate so it can be raised without a null check, even when no
		/// host has subscribed.
		/// </summary>
		public event EventHandler EditNameRequested = delegate { };
		private Controller appController;

		//----------------------------------------------------------

		public UserSettingsDialog()
		{
			// Required to initialize variables

			InitializeComponent();
			this.RefreshTouchMode();
			this.UpdateLanguageButtons();
		}

		//----------------------------------------------------------

		private void RefreshTouchMode()
		{
		}

		//----------------------------------------------------------

		public void Initialize(Controller ctrl)
		{
			// ChangeLanguageTo and the name label depend on this field, so a button press before
			// this call would dereference null.
			appController = ctrl;
			appController.LanguageChanged += new Controller.LanguageChangeHandler(appController_LanguageChanged);

			appController.UserChanged += new EventHandler(appController_UserChanged);
		}

		//----------------------------------------------------------
		/// <summary>
		/// Pop the language buttons
		/// </summary>

		private void UpdateLanguageButtons()
		{
			try
			{
				string lang = Settings.Default.Language;
				// A toggle is checked only when the saved string equals its value exactly, so a
				// saved value matching no button leaves every toggle unchecked. Any exception here
				// is swallowed, and the toggles keep their previous state.
				btnEN.IsChecked = (lang == FormLoader.ReplacePath(11816));
				btnFR.IsChecked = (lang == FormLoader.ReplacePath(11821));
				btnNL.IsChecked = (lang == FormLoader.ReplacePath(11826));
				btnDE.IsChecked = (lang == FormLoader.ReplacePath(11837));
				btnCN.IsChecked = (lang == FormLoader.ReplacePath(11842));
				btnRU.IsChecked = (lang == FormLoader.ReplacePath(11853));
			}
			catch { ; }
		}

		//----------------------------------------------------------

		private void ChangeLanguageTo(string lang)
		{
			// Change language if different

			if (Settings.Default.Language != lang)
			{
				// Persisted before the culture switch, so the choice survives a restart even if
				// the refresh below fails.
				Settings.Default.Language = lang;
				Settings.Default.Save();

				// The UI culture is set to the same specific culture, so resource lookups and
				// formatting follow one language.
				Thread.CurrentThread.CurrentCulture =
					CultureInfo.CreateSpecificCulture(lang);
				Thread.CurrentThread.CurrentUICulture =
					Thread.CurrentThread.CurrentCulture;

				// The toggles here change only when the controller raises LanguageChanged, which
				// runs appController_LanguageChanged.
				appController.RefreshUserLanguage();		// refresh all resources
			}
		}

		//----------------------------------------------------------

		private void appController_UserChanged(object sender, EventArgs e)
		{
			lblUserName.Text = appController.CurrentUser.Name;
		}

		//----------------------------------------------------------

		private void appController_LanguageChanged()
		{
			RefreshTouchMode();
			this.UpdateLanguageButtons();
		}

		//----------------------------------------------------------

		private void btnEN_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Pressing the language already saved does nothing, because ChangeLanguageTo compares
			// first.
			ChangeLanguageTo(FormLoader.ReplacePath(11816));
		}

		//----------------------------------------------------------

		private void btnNL_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			ChangeLanguageTo(FormLoader.ReplacePath(11826));
		}

		//----------------------------------------------------------

		private void btnFR_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			ChangeLanguageTo(FormLoader.ReplacePath(11821));
		}

		//----------------------------------------------------------

		private void btnDE_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			ChangeLanguageTo(FormLoader.ReplacePath(11837));
		}

		//----------------------------------------------------------

		private void btnCN_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			ChangeLanguageTo(FormLoader.ReplacePath(11842));
		}

		//----------------------------------------------------------

		private void btnRU_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			ChangeLanguageTo(FormLoader.ReplacePath(11853));
		}

		//----------------------------------------------------------

		private void btnEditName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Marking the event handled stops further routing of the press, so the host reacts
			// only through EditNameRequested.
			e.Handled = true;
			EditNameRequested(sender, e);
		}
	}

	//----------------------------------------------------------

	public class BooleanAndConverter : IMultiValueConverter
	{
		public BooleanAndConverter() { }

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Values that are neither bool nor int are skipped, and an int counts as false only
			// when it is zero. For example, {true, 3, null} gives true, {true, 0} gives false, and
			// an empty array gives true.
			foreach (object value in values)
			{
				if (value is bool || value is int)
				{
					if (!System.Convert.ToBoolean(value))
						return false;
				}
			}

			return true;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// Only one-way bindings are supported.
			throw new NotSupportedException(FormLoader.ReplacePath(11953));
		}
	}
}
