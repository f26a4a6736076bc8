/*
 * Registers MainViewModel with SimpleIoc.Default in the static constructor and makes that
 * container CommonServiceLocator's provider, so every read of Main goes through
 * ServiceLocator.Current and gets the container's single instance.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace TapLock.ViewModel
{
	/// <summary>
	/// Provides access to the view models comprising the state of
	/// the application.
	/// </summary>
	public class ViewModelLocator
	{
		static ViewModelLocator()
		{
			ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

			SimpleIoc.Default.Register<MainViewModel>();
		}

		/// <summary>
		/// Gets the Main view model
		/// </summary>
		public MainViewModel Main
		{
			get
			{
				return ServiceLocator.Current.GetInstance<MainViewModel>();
			}
		}

		/// <summary>
		/// Cleans up all the resources.
		/// </summary>
		public static void Cleanup()
		{
		}
	}
}
